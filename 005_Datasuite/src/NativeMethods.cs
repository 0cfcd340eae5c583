/*
 * Keeps Windows from sleeping or turning off the display while work runs, and hands control of
 * sleep back to the system afterwards.
 */
using System.Runtime.InteropServices;

namespace Datasuite
{
    internal static class NativeMethods
    {
        public static void PreventSleep()
        {
            EXECUTION_STATE result = SleepUtil.SetThreadExecutionState(
                EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                EXECUTION_STATE.ES_DISPLAY_REQUIRED |
                EXECUTION_STATE.ES_AWAYMODE_REQUIRED |
                EXECUTION_STATE.ES_CONTINUOUS);
            // A zero result means the request was refused, so it is retried without the away-mode
            // flag.
            if (result == 0)
                SleepUtil.SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED
                                                  | EXECUTION_STATE.ES_DISPLAY_REQUIRED
                                                  | EXECUTION_STATE.ES_CONTINUOUS);
        }

        public static void AllowSleep()
        {
            // Passing only the continuous flag clears the earlier system and display requirements.
            _ = SleepUtil.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }
    }
}
