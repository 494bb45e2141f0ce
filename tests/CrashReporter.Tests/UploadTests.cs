/*
 * Runs end-to-end upload tests against a Python script from the repository's stubs folder.
 * UploadServiceFixture starts the script once for the whole UploadTests class on the port of the
 * configured service URL, waits until it accepts connections, and kills it on disposal. The tests
 * send reports through the real ReportSender and PreSignedUploadRequestService, then inspect what
 * the script stored or how it refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garnorex.Reporter.CP2077.Helpers;
using Garnorex.Reporter.CP2077.Preparation;
using Garnorex.Reporter.CP2077.Upload;
using Xunit;

namespace Garnorex.Reporter.CP2077.Tests
{
    /// <summary>
    /// Runs the upload service's stand-in of stubs/ on the port of the program's setting.
    /// </summary>
    public sealed class UploadServiceFixture : IDisposable
    {
        private readonly Process _service;

        public UploadServiceFixture()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' directory until it finds a folder that contains
            // stubs.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }

            var port = new Uri(new PreSignedUploadRequestServiceOptions().ServiceUrl).Port;
            // The script gets its path, the port and the storage folder as arguments.
            // StorageFolder is already set here because property initializers run before the
            // constructor body.
            _service = Process.Start(new ProcessStartInfo(
                "python3", $"{Path.Combine(root.FullName, "stubs", "upload_service.py")} {port} {StorageFolder}")
            {
                UseShellExecute = false
            });

            // Tries to connect every 100 ms. Attempts 0 to 49 swallow the refusal, so after about
            // 5 seconds attempt 50 lets the SocketException fail the fixture.
            for (var attempt = 0;; attempt++)
            {
                try
                {
                    using (new TcpClient("localhost", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string StorageFolder { get; } =
            Path.Combine(Path.GetTempPath(), "CrashReporter.Uploads." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _service.Kill();
            _service.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one UploadServiceFixture for all tests in this class and disposes it after
    /// them.
    /// </summary>
    public class UploadTests : IClassFixture<UploadServiceFixture>
    {
        private readonly UploadServiceFixture _uploadService;

        public UploadTests(UploadServiceFixture uploadService)
        {
            _uploadService = uploadService;
        }

        [Fact]
        public void SendReport_uploads_the_packed_report()
        {
            var crashDirectory = TestLocalAppData.EmptyReportQueue().CreateSubdirectory("crash");
            File.WriteAllText(Path.Combine(crashDirectory.FullName, "dump.txt"), "crash data");
            var report = ReportCreator.Create(new CrashDataLocator());

            ReportSender.SendReport(report, new PreSignedUploadRequestService(new PreSignedUploadRequestServiceOptions()));

            // The test expects the archive at StorageFolder/<client id>/crash.7z, holding the
            // crash folder with dump.txt and the sysinfo.json that preparation added.
            var extracted = Path.Combine(_uploadService.StorageFolder, "extracted");
            var sevenZip = Process.Start(new ProcessStartInfo(
                Path.Combine(CurrentExecutableDirectoryHelper.GetCurrentExecutableDirectory(), "7z.exe"),
                $"x {Path.Combine(_uploadService.StorageFolder, report.ClientId, "crash.7z")} -o{extracted}")
            {
                UseShellExecute = false
            });
            sevenZip.WaitForExit();
            Assert.Equal(0, sevenZip.ExitCode);
            Assert.Equal("crash data", File.ReadAllText(Path.Combine(extracted, "crash", "dump.txt")));
            Assert.True(File.Exists(Path.Combine(extracted, "crash", "sysinfo.json")));
        }

        [Fact]
        public void SendReport_throws_and_leaves_no_archive_when_the_service_refuses_or_7zip_fails()
        {
            var crashDirectory = TestLocalAppData.EmptyReportQueue().CreateSubdirectory("crash");
            var service = new PreSignedUploadRequestService(new PreSignedUploadRequestServiceOptions());
            var archivePath = Path.Combine(Path.GetTempPath(), "crash.7z");

            // An empty client id is expected to be refused with 400, which GetResponse raises as a
            // WebException carrying the response. The finally block must still remove the packed
            // archive.
            var refused = Assert.Throws<WebException>(() => ReportSender.SendReport(
                new Report { CrashDirectory = crashDirectory, ClientId = "", ProductId = "1.2.3" }, service));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse) refused.Response).StatusCode);
            Assert.False(File.Exists(archivePath));

            // Once the empty directory is gone, 7-Zip fails before any request is made, and
            // SevenZipRunner's InvalidOperationException must still leave no archive behind.
            crashDirectory.Delete();
            Assert.Throws<InvalidOperationException>(() => ReportSender.SendReport(
                new Report { CrashDirectory = crashDirectory, ClientId = "client", ProductId = "1.2.3" }, service));
            Assert.False(File.Exists(archivePath));
        }

        [Fact]
        public void EncodeCommandLineArguments_quotes_what_argv_parsing_would_split()
        {
            // Backslashes are doubled only before a quote: an escaped quote inside (a\"b) or the
            // closing quote (the trailing \ of C:\my dir\). The empty string becomes a pair of
            // quotes, and the second call forces quotes around even a plain argument.
            Assert.Equal(
                @"plain ""with space"" ""a\\\""b"" ""C:\my dir\\"" """"",
                ArgumentEncoding.EncodeCommandLineArguments(new[] { "plain", "with space", @"a\""b", @"C:\my dir\", "" }));
            Assert.Equal(@"""plain""", ArgumentEncoding.EncodeCommandLineArguments(new[] { "plain" }, true));
        }
    }
}
