/*
 * Runs HID end to end against an external head process. The Head fixture starts the "device"
 * program, takes its first output line as the path to open, and queues every later line so tests
 * can wait for what the head reports. xUnit builds one Head for the whole HIDTests class and kills
 * it when the class is done, so state written by one test, such as a serial number, stays in the
 * head. Each Use opens a fresh HID, runs one job and closes it even when the job throws. Tests
 * write and read in separate Use calls, so the value comes back from the head rather than from the
 * HID object.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ELRAVEL.Tests
{
    // Starts the stand-in head (stubs/device) and collects the lines it prints.
    public class Head : IDisposable
    {
        private readonly Process m_oDevice;
        private readonly BlockingCollection<string> m_oLines = new BlockingCollection<string>();
        public readonly string DevicePath;

        public Head()
        {
            m_oDevice = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // This line is read before the reader thread starts, so the path is never queued as a
            // printed line.
            DevicePath = m_oDevice.StandardOutput.ReadLine();
            // The thread is a background thread, so this reader never keeps the test process
            // alive.
            new Thread(() =>
            {
                string strLine;
                while ((strLine = m_oDevice.StandardOutput.ReadLine()) != null)
                    m_oLines.Add(strLine);
            }) { IsBackground = true }.Start();
        }

        // True once the head prints this line, false when it does not within 5 seconds.
        public bool Printed(string strLine)
        {
            string strNext;
            // Each wait for a line lasts up to 5000 ms, so the limit restarts after every line.
            // Lines that do not match are taken and dropped, so later calls see only what follows.
            while (m_oLines.TryTake(out strNext, 5000))
            {
                if (strNext == strLine)
                    return true;
            }
            return false;
        }

        public void Dispose()
        {
            m_oDevice.Kill();
        }
    }

    // The head is opened for exclusive access, so each HID is closed before the next opens it.
    public class HIDTests : IClassFixture<Head>
    {
        private readonly Head m_oHead;

        public HIDTests(Head oHead)
        {
            m_oHead = oHead;
        }

        private void Use(Action<HID> job)
        {
            HID oHid = new HID();
            oHid.Initialise(m_oHead.DevicePath);
            try
            {
                job(oHid);
            }
            finally
            {
                oHid.CloseDevice();
            }
        }

        [Theory]
        [InlineData("AB12CD34", "AB12CD34")]
        [InlineData("SERIAL-NUMBER", "SERIAL-N")]
        [InlineData("XY", "XY\0\0\0\0\0\0")]
        public void SerialNumberIsStoredAndReadBack(string strSerial, string strExpected)
        {
            Use(oHid => oHid.SetSerialNumber(strSerial));
            Use(oHid => Assert.Equal(strExpected, oHid.GetSerialNumber()));
        }

        [Fact]
        public void CapabilitiesAreStoredAndReadBack()
        {
            Use(oHid => oHid.SetCapabilities(1, 2, 3));
            Use(oHid =>
            {
                byte PanTilt = 0, Relays = 0, LANC = 0;
                Assert.True(oHid.GetCapabilities(ref PanTilt, ref Relays, ref LANC));
                Assert.Equal(new byte[] { 1, 2, 3 }, new byte[] { PanTilt, Relays, LANC });
            });
        }

        [Fact]
        public void SoftwareVersionShowsTheDevicesBytes()
        {
            // The stand-in head answers major 1, minor 2, year 24, month 3, day 15.
            Use(oHid => Assert.Equal("V01.02 15/03/2024", oHid.GetSoftwareVersion()));
        }

        [Fact]
        public void TallyLampTurnsOnAndOff()
        {
            Use(oHid => oHid.SetTallyLamp(true));
            // Printed drops the lines before its match, so "tally off" is looked for only after
            // "tally on".
            Assert.True(m_oHead.Printed("tally on"));
            Use(oHid => oHid.SetTallyLamp(false));
            Assert.True(m_oHead.Printed("tally off"));
        }

        [Fact]
        public void ClosedDeviceOpensAgainOnTheNextReport()
        {
            Use(oHid =>
            {
                // Closing inside the job leaves SendData to reopen the path itself, and Use then
                // closes it once more.
                oHid.CloseDevice();
                Assert.True(oHid.SendData(new byte[11] { 0, 7, 1, 0, 0, 0, 0, 0, 0, 0, 0 }));
            });
            Assert.True(m_oHead.Printed("report 0 7 1 0 0 0 0 0 0 0 0"));
        }

        [Fact]
        public void OpeningErrors()
        {
            HID oMissing = new HID();
            Assert.Equal("Failed to create device file",
                Assert.Throws<ApplicationException>(() => oMissing.Initialise("/nonexistent/head")).Message);
            byte[] bufferRx = new byte[11];
            // After the failed Initialise, the calls report failure in different ways: false, an
            // exception or the text "Error".
            Assert.False(oMissing.SendData(new byte[11]));
            Assert.False(oMissing.ReadData(new byte[11], ref bufferRx));
            // A head that cannot be opened is not connected, and no read reports a zero reply as its answer.
            Assert.False(oMissing.CheckConnected());
            Assert.Throws<ApplicationException>(() => oMissing.GetSerialNumber());
            byte PanTilt = 0, Relays = 0, LANC = 0;
            Assert.False(oMissing.GetCapabilities(ref PanTilt, ref Relays, ref LANC));
            Assert.Equal("Error", oMissing.GetSoftwareVersion());

            // The failed open releases the file, so the second fails the same way.
            string strFile = Path.GetTempFileName();
            for (int i = 0; i < 2; i++)
                Assert.Equal("GetPreparsedData failed",
                    Assert.Throws<ApplicationException>(() => new HID().Initialise(strFile)).Message);
            File.Delete(strFile);
        }
    }
}
