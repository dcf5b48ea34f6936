/*
 * Mirrors the Win32 SECURITY_ATTRIBUTES structure in sequential layout for marshalling to native
 * calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Vsta.Host
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// An int, matching the four-byte Win32 BOOL.
        /// </summary>
        public int bInheritHandle;
    }
}
