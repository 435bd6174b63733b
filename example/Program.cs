/*
 * Reads a device path and a command from the arguments, opens a HID on that path, runs the one
 * matching HID call and prints its result, then closes the device. If opening fails, the run
 * prints the error message and ends before any command runs.
 */
using System;
using System.Linq;

namespace ELRAVEL
{
    // Example <device path> <command> [values]: runs one job of HID against a head.
    class Program
    {
        static void Main(string[] args)
        {
            HID oHid = new HID();
            try
            {
                oHid.Initialise(args[0]);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }

            // A command that matches no case does nothing, and the device is still closed below.
            switch (args[1])
            {
                case "connected":
                    Console.WriteLine(oHid.CheckConnected());
                    break;
                case "serial":
                    Console.WriteLine(oHid.GetSerialNumber());
                    break;
                case "set-serial":
                    oHid.SetSerialNumber(args[2]);
                    break;
                case "capabilities":
                    byte PanTilt = 0, Relays = 0, LANC = 0;
                    bool bRes = oHid.GetCapabilities(ref PanTilt, ref Relays, ref LANC);
                    // Prints the result, then the three bytes, for example "True 1 2 3".
                    Console.WriteLine(bRes + " " + PanTilt + " " + Relays + " " + LANC);
                    break;
                case "set-capabilities":
                    oHid.SetCapabilities(byte.Parse(args[2]), byte.Parse(args[3]), byte.Parse(args[4]));
                    break;
                case "version":
                    Console.WriteLine(oHid.GetSoftwareVersion());
                    break;
                case "tally":
                    // Any word other than "on" turns the lamp off.
                    oHid.SetTallyLamp(args[2] == "on");
                    break;
                case "send":
                    // An 11-byte report holding the given numbers, the rest zero.
                    byte[] bufferTx = new byte[11];
                    // The values after the command become bytes from offset 0, so "send 0 7 1"
                    // gives 0, 7, 1 and eight zeros. More than 11 values make CopyTo throw.
                    args.Skip(2).Select(byte.Parse).ToArray().CopyTo(bufferTx, 0);
                    Console.WriteLine(oHid.SendData(bufferTx));
                    break;
            }

            oHid.CloseDevice();
        }
    }
}
