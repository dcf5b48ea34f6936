/*
 * Groups Win32 values for a process-creation flag and wait results, plus a timeout.
 */
using System;

namespace Vsta.Host
{
    /// <summary>
    /// Win32 constants.
    /// </summary>
    static class Win32Constants
    {
        #region Process Constants
        /// <summary>
        /// Process-creation flag that gives the new process its own console.
        /// </summary>
        public const uint CREATE_NEW_CONSOLE = 0x00000010;
        #endregion

        #region Other Constants
        /// <summary>
        /// 60000 is one minute when passed as a Win32 wait timeout, which is in milliseconds.
        /// </summary>
        public const int TIME_OUT = 60000;
        #endregion

        #region Object Constants
        public const UInt32 WAIT_ABANDONED = 0x00000080;
        public const UInt32 WAIT_OBJECT_0 = 0x00000000;
        public const UInt32 WAIT_TIMEOUT = 0x00000102;
        /// <summary>
        /// Declared unsigned so the all-ones result compares equal.
        /// </summary>
        public const UInt32 WAIT_FAILED = 0xFFFFFFFF;
        #endregion
    }
}
