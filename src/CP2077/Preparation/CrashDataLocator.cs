using System.IO;
using System.Linq;

namespace Garnorex.Reporter.CP2077.Preparation
{
    /// <summary>
    /// Picks the newest report of the queue, the one the game has just written.
    /// </summary>
    internal class CrashDataLocator : ICrashDataLocator
    {
        public DirectoryInfo LocateCrashDataDirectory()
        {
            var newestReport = new DirectoryInfo(WellKnownPaths.ReportQueueDirectoryPath)
                .GetDirectories()
                .OrderByDescending(report => report.CreationTime)
                .FirstOrDefault();

            if (newestReport == null)
            {
                throw new DirectoryNotFoundException(
                    $"The report queue '{WellKnownPaths.ReportQueueDirectoryPath}' holds no report.");
            }

            return newestReport;
        }
    }
}
