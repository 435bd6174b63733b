/*
 * Declares the kernel32 and hid.dll entry points, and the flag values, needed to open a device
 * path as a file handle and query its HID report layout. The Windows API expects this order: a
 * handle from CreateFile, preparsed data taken from that handle, then HidP_GetCaps on that data.
 * HidD_FreePreparsedData and CloseHandle then release the data and the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ELRAVEL
{
    // The Windows API calls that HID makes to open a HID device and read its capabilities.
    public class Win32Usb
    {
        [Flags]
        public enum EFileAccess : uint
        {
            /// <summary>
            /// Flags combine with OR, so read and write together give 0xC0000000.
            /// </summary>
            GenericRead  = 0x80000000,
            GenericWrite = 0x40000000
        }

        public enum ECreationDisposition : uint
        {
            /// <summary>
            /// With this value, CreateFile fails on a missing path instead of creating a file.
            /// </summary>
            OpenExisting = 3
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            Overlapped = 0x40000000
        }

        // Windows' HIDP_CAPS; HID reads only the first four fields.
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        public struct HidCaps
        {
            public short Usage;
            public short UsagePage;
            public short InputReportByteLength;
            public short OutputReportByteLength;
        }

        /// <summary>
        /// CreateFile signals failure with this value, not with a zero handle.
        /// </summary>
        public static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the cause after a failed call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_FreePreparsedData(ref IntPtr pData);

        /// <summary>
        /// Returns an NTSTATUS code rather than a bool, so a caller compares it against the HID
        /// success status.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        public static extern int HidP_GetCaps(IntPtr lpData, out HidCaps oCaps);
    }
}
