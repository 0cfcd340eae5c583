using System;
using System.Runtime.InteropServices;

namespace Datasuite
{
    [Flags]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001
    }

    internal static class SleepUtil
    {
        /// <summary>
        /// Tells Windows whether the system and display must stay awake. Returns the previous state,
        /// or 0 when the call failed; elsewhere than on Windows there is nothing to call and 0 is
        /// returned.
        /// </summary>
        public static EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags) =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? NativeSetThreadExecutionState(esFlags) : 0;

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        private static extern EXECUTION_STATE NativeSetThreadExecutionState(EXECUTION_STATE esFlags);
    }
}
