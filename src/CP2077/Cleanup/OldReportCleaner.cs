/*
 * Deletes report directories in the report queue that were created more than 30 days before the
 * current local time. It logs the counts, each deletion and how it went. An empty queue, or a
 * queue with no old reports, ends the run early. A failed deletion is logged and the loop moves on
 * to the next report.
 */
using System;
using System.IO;
using System.Linq;
using Garnorex.Reporter.CP2077.Logging;
using Garnorex.Reporter.CP2077.Preparation;

namespace Garnorex.Reporter.CP2077.Cleanup
{
    internal static class OldReportCleaner
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(OldReportCleaner));

        public static void Clean()
        {
            const int storagePeriodDays = 30;
            var storagePeriod = TimeSpan.FromDays(storagePeriodDays);
            Logger.Info($"Looking for old reports to clean. Storage period is set to {storagePeriodDays} days.");

            // Now is read once, so every report is aged against the same instant, both in the
            // filter and in the logged age.
            var now = DateTime.Now;
            var reportQueueDirectory = new DirectoryInfo(WellKnownPaths.ReportQueueDirectoryPath);
            var reports = reportQueueDirectory.GetDirectories().ToList();

            Logger.Info($"Total report count: {reports.Count}.");

            if (reports.Count == 0)
            {
                Logger.Info("Nothing to do.");
                return;
            }

            // The comparison is strict, so a report exactly 30 days old is kept.
            var oldReports = reports
                .Where(report => now - report.CreationTime > storagePeriod)
                .ToList();

            Logger.Info($"Old reports to delete: {oldReports.Count}.");

            if (oldReports.Count == 0)
            {
                Logger.Info("Nothing to do.");
                return;
            }

            foreach (var oldReport in oldReports)
            {
                Logger.Info($"Deleting report: {oldReport.FullName}");
                Logger.Info($"Age: {now - oldReport.CreationTime}");

                try
                {
                    // The recursive flag removes the report's files and subdirectories together
                    // with the directory.
                    oldReport.Delete(true);
                    Logger.Info("Deletion succeeded.");
                }
                catch (Exception exc)
                {
                    Logger.Error(exc, "Deletion failed.");
                }
            }

            Logger.Info("Cleanup finished.");
        }
    }
}
