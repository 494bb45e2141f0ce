using System;
using System.IO;
using Garnorex.Reporter.CP2077.Preparation;

namespace Garnorex.Reporter.CP2077.Tests
{
    /// <summary>
    /// Points local application data (under Mono, $XDG_DATA_HOME) at a temporary folder before
    /// WellKnownPaths is first used, and makes the REDEngine folder that the game would have made.
    /// </summary>
    internal static class TestLocalAppData
    {
        static TestLocalAppData()
        {
            Environment.SetEnvironmentVariable(
                "XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "CrashReporter.Tests." + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(Path.GetDirectoryName(WellKnownPaths.CrashReporterLog));
        }

        public static DirectoryInfo EmptyReportQueue()
        {
            var queue = new DirectoryInfo(WellKnownPaths.ReportQueueDirectoryPath);
            if (queue.Exists)
            {
                queue.Delete(true);
            }

            queue.Create();
            return queue;
        }
    }
}
