/*
 * Mirrors the Win32 PROCESS_INFORMATION structure in sequential layout so it can be marshalled to
 * native process-creation calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Vsta.Host
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }
}
