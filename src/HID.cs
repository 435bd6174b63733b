using System;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.IO;

namespace ELRAVEL
{
    public class HID : Win32Usb
    {
        public const int UP         = 0x01;
        public const int UP_RIGHT   = 0x02;
        public const int RIGHT      = 0x03;
        public const int DOWN_RIGHT = 0x04;
        public const int DOWN       = 0x05;
        public const int DOWN_LEFT  = 0x06;
        public const int LEFT       = 0x07;
        public const int UP_LEFT    = 0x08;
        public const int STOP       = 0x00;
        public const int FAST       = 0x10;
 
        private string strDevicePath = "";

        private IntPtr m_hHandle = IntPtr.Zero;
        private FileStream m_oFile;
        private int m_nInputReportLength;
        private int m_nOutputReportLength;

        // Store the device path and open the device.
        public void Initialise(string _strDevicePath)
        { 
            strDevicePath = _strDevicePath;
            Initialise();
        }
        
        // Initialise method used to open the device for Read and Write.
        public void Initialise()
        {
            // Open the device pointed to.
            m_hHandle = Win32Usb.CreateFile(strDevicePath,
                    (uint)(Win32Usb.EFileAccess.GenericRead | Win32Usb.EFileAccess.GenericWrite),
                    0,  // Exclusive access
                    IntPtr.Zero,
                    (uint)Win32Usb.ECreationDisposition.OpenExisting,
                    (uint)Win32Usb.EFileAttributes.Overlapped,
                    IntPtr.Zero);

            if (m_hHandle != Win32Usb.InvalidHandleValue)
            {
                
                // Get the caps of the device.
                IntPtr ipHidData;
                if (Win32Usb.HidD_GetPreparsedData(m_hHandle, out ipHidData))
                {
                    try
                    {
                        // get capabilities
                        Win32Usb.HidCaps oCaps;
                        Win32Usb.HidP_GetCaps(ipHidData, out oCaps);
                        m_nInputReportLength = oCaps.InputReportByteLength;
                        m_nOutputReportLength = oCaps.OutputReportByteLength;
                        
                        // Create a File stream from the safe file handle we have for the device/
                        m_oFile = new FileStream(new SafeFileHandle(m_hHandle, false),
                            FileAccess.ReadWrite, m_nInputReportLength, true);
                        
                       
                    }
                    catch
                    {
                       
                        // Any failure while reading caps or building the stream ends up here; the
                        // handle is closed so that the device can be opened again.
                        Win32Usb.CloseHandle(m_hHandle);
                        throw new ApplicationException("Failed to get the detailed data from the hid.");
                    }
                    finally
                    {
                        // Runs on success and on failure, so the preparsed data is always released
                        // once obtained.
                        Win32Usb.HidD_FreePreparsedData(ref ipHidData);
                    }
                }
                else
                {
                    Win32Usb.CloseHandle(m_hHandle);
                    throw new ApplicationException("GetPreparsedData failed");
                }
            }
            else
            {
                // Reset the handle pointer if invalid.
               m_hHandle = System.IntPtr.Zero;

               throw new ApplicationException("Failed to create device file");
            }
        }

        // Close the device..
        public void CloseDevice()
        {
            // Close the filestream & handle if the device is open..
            if (m_oFile != null)
            {
                m_oFile.Close();
                m_oFile.Dispose();
                m_oFile = null;
                // Closed after the stream because the stream does not own this handle.
                Win32Usb.CloseHandle(m_hHandle);
            }
        }

        /// <summary>
        /// Returns true unless the serial number request throws.
        /// </summary>
        public bool CheckConnected()
        {
            bool bRes = false;

            // Let's try..
            try
            {
                GetSerialNumber();
                bRes = true;
            }
            catch
            {
                
            }
            return bRes;
        }

        public string   GetSerialNumber()
        {
            // Build and return serial number.
            string strSerialNumber = "";
            byte[] bufferRx = new byte[11];

            // Read the device for the data.
            byte[] bufferTx = new byte[11];
            // Byte 0 is the report ID and byte 1 the command; 255 requests the serial number.
            bufferTx[1] = 255;

            if (!ReadData(bufferTx,ref bufferRx))
                throw new ApplicationException("Failed to read from the device");

            // Convert the bytes to text numbers and
            // return
            ASCIIEncoding asci = new ASCIIEncoding();

            // The reply carries the serial as 8 ASCII characters in bytes 3 to 10.
            strSerialNumber = asci.GetString(bufferRx, 3, 8);

            return strSerialNumber;
        }

        public bool      GetCapabilities(ref byte PanTilt, ref byte Relays, ref byte LANC)
        {
            bool bRes = false;
            byte[] bufferRx = new byte[11];
            try
            {
                // Read the device for the data.
                byte[] bufferTx = new byte[11];
                // 252 requests the capabilities, returned in reply bytes 3, 4 and 5.
                bufferTx[1] = 252;

                if (!ReadData(bufferTx, ref bufferRx))
                    throw new ApplicationException("Failed to read from the device");

                PanTilt = bufferRx[3];
                Relays = bufferRx[4];
                LANC = bufferRx[5];

                bRes = true;
            }
            catch
            {
                // Failure to write to device?
            }
            return bRes;
        }

        public string GetSoftwareVersion()
        {
            string strSoftwareVersion = "";
            byte[] bufferRx = new byte[11];
            try
            {
                // Read the device for the data.
                byte[] bufferTx = new byte[11];
                bufferTx[1] = 254;

                if (!ReadData(bufferTx, ref bufferRx))
                    throw new ApplicationException("Failed to read from the device");

                // convert to nicer format
                // V01.01 28/01/2010

                strSoftwareVersion = "V" + bufferRx[3].ToString("00") + "." + bufferRx[4].ToString("00"); 
                // Byte 5 is a two-digit year, byte 6 the month and byte 7 the day. For example,
                // bytes 3..7 = 1,1,10,1,28 give "V01.01 28/01/2010".
                strSoftwareVersion += " " + bufferRx[7].ToString("00") + "/" + bufferRx[6].ToString("00") + "/20" + bufferRx[5].ToString("00"); 

            }
            catch
            {
                strSoftwareVersion = "Error";
            }
            return strSoftwareVersion;
        }

        public bool     SetSerialNumber(string SN)
        {
            byte[] bufferTx = new byte[11];
            bufferTx[0] = 0;
            bufferTx[1] = 253;          // id for setting serial

            // Takes at most 8 characters. Each is cast to one byte, keeping only its low 8 bits. A
            // shorter string leaves the remaining bytes zero.
            for (int i = 0; i < SN.Length && i < 8; i++)
            {
                // The serial goes in bytes 2 to 9 here, while the read reply carries it from byte
                // 3.
                bufferTx[2 + i] = (byte)SN[i];
            }

            return SendData(bufferTx);

        }
        
        public bool     SetCapabilities(byte PanTilt, byte Relays, byte LANC)
        {
            byte[] bufferTx = new byte[11] { 0, 251, PanTilt, Relays, LANC, 0, 0, 0, 0, 0, 0 };

            return SendData(bufferTx);
        }

        public bool     SetTallyLamp(bool state)
        {
            byte[] bufferTx = new byte[11] { 0, 146, 0, 0, 0, 0, 0, 0, 0, 0, 0 };    // command 0x92

            // Byte 2 is 1 for on and stays 0 for off.
            if (state) 
                bufferTx[2] = 1;

            return SendData(bufferTx);
        }


        public bool SendData(byte[] Data)
        {
            bool bRes = false;

            try
            {
                // Attempt to open if not already..
                if (m_oFile == null)
                {
                    // Opens on first use. If opening throws, the catch returns false.
                    Initialise();
                }

                m_oFile.Write(Data, 0, Data.Length);
                bRes = true;
            }
            catch
            {
                // Don't marked as connected..
            }

            return bRes;
        }

        public bool ReadData(byte[] TxData, ref byte[] RxData)
        {
            bool bRes = false;
            Int32 BytesRead = 0;

            try
            {
                // Attempt to open if not already..
                if (m_oFile == null)
                {
                    Initialise();
                }

                // Send the data..
                m_oFile.Write(TxData, 0, TxData.Length);

                 // Get the data..
                 // RxData must hold at least 11 bytes. The result is true only when exactly 11
                 // bytes come back.
                 BytesRead = m_oFile.Read(RxData, 0, 11);

                 // If we have all the bytes..
                 bRes = (BytesRead == 11);
            }
            catch 
            {
                // Don't mark as connected..
            }
            
            return bRes;
        }

    }
}
