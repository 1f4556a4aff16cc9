using System.Diagnostics;

namespace Garverio.Utils
{
    public static class ProcessUtils
    {
        /// <summary>True when a process with that name (no ".exe") runs.</summary>
        public static bool IsProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }
    }
}
