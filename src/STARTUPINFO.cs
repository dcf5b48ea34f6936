/*
 * Managed layout of the Win32 STARTUPINFO structure that CreateProcess reads: Sequential keeps the
 * native field order, and CharSet.Auto marshals the string fields as Unicode on current Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Vsta.Host
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct STARTUPINFO
    {
        /// <summary>
        /// Win32 expects cb to hold the structure's size in bytes, as Marshal.SizeOf gives.
        /// </summary>
        public int cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public int dwX;
        public int dwY;
        public int dwXSize;
        public int dwYSize;
        public int dwXCountChars;
        public int dwYCountChars;
        public int dwFillAttribute;
        public int dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }
}
