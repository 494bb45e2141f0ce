/*
 * Uploads one prepared report. SendReport packs its crash directory with SevenZipRunner, gets a
 * URL from the injected IPreSignedUploadRequestService, and PUTs the archive file there, logging
 * each step.
 */
using System.IO;
using System.Net;
using Garnorex.Reporter.CP2077.Helpers;
using Garnorex.Reporter.CP2077.Logging;
using Garnorex.Reporter.CP2077.Preparation;

namespace Garnorex.Reporter.CP2077.Upload
{
    internal static class ReportSender
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(ReportSender));

        /// <summary>
        /// Packs the crash directory into a temporary 7-Zip archive and uploads it to a pre-signed
        /// URL. Failures propagate; the archive is deleted whatever happens.
        /// </summary>
        public static void SendReport(Report report, IPreSignedUploadRequestService uploadRequestService)
        {
            // For a directory named crash this gives crash.7z, which is both the temporary file's
            // name and the name sent to the service.
            var archiveName = report.CrashDirectory.Name + ".7z";
            var archivePath = Path.Combine(Path.GetTempPath(), archiveName);

            try
            {
                Logger.Info($"Packing '{report.CrashDirectory.FullName}' into '{archivePath}'.");
                // The archive keeps the directory itself as its top folder, so entries read
                // crash/dump.txt.
                SevenZipRunner.Run(SevenZipCommand.Add, archivePath, report.CrashDirectory.FullName);

                Logger.Info("Requesting a pre-signed upload URL.");
                var uploadUrl = uploadRequestService.RequestUploadUrl(report.ClientId, report.ProductId, archiveName);

                Logger.Info("Uploading the report.");
                var request = (HttpWebRequest) WebRequest.Create(uploadUrl);
                request.Method = "PUT";
                // HttpWebRequest needs the length set before GetRequestStream, so that it can send
                // the body with a fixed Content-Length.
                request.ContentLength = new FileInfo(archivePath).Length;

                using (var archiveStream = File.OpenRead(archivePath))
                using (var requestStream = request.GetRequestStream())
                {
                    archiveStream.CopyToNet35(requestStream, 81920);
                }

                // GetResponse follows redirects and throws on an error answer.
                using (request.GetResponse())
                {
                    Logger.Info("Report has been sent.");
                }
            }
            finally
            {
                Logger.Info($"Deleting temporary archive '{archivePath}'.");
                // File.Delete does not throw when the file is missing, so this step also completes
                // when 7-Zip failed before writing the archive.
                File.Delete(archivePath);
            }
        }
    }
}
