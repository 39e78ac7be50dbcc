// Stand-in for the check whether the UI program runs: true while a process of UiProcessName runs
// on this machine.
using System.Diagnostics;

namespace IXVEVO.Omen.Core.Common.Utilities
{
    public static class OmenSessionHelper
    {
        public static string UiProcessName { get; set; } = "IXVEVO.Omen.UI";

        public static bool IsOmenUiRunning => Process.GetProcessesByName(UiProcessName).Length > 0;
    }
}
