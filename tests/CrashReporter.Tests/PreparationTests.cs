/*
 * Tests report preparation, cleanup and logging against the temporary local application data that
 * TestLocalAppData sets up. Each test first empties the shared report queue, so no report from an
 * earlier test is seen. The Sha256 helper recomputes hashes in the same lowercase hex form as the
 * checksum file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Garnorex.Reporter.CP2077.Cleanup;
using Garnorex.Reporter.CP2077.Logging;
using Garnorex.Reporter.CP2077.Preparation;
using Xunit;

namespace Garnorex.Reporter.CP2077.Tests
{
    public class PreparationTests
    {
        [Fact]
        public void Create_prepares_the_newest_report()
        {
            var queue = TestLocalAppData.EmptyReportQueue();
            var older = queue.CreateSubdirectory("older");
            // newer is created after older, which gives it the later creation time that
            // CrashDataLocator sorts by.
            var newer = queue.CreateSubdirectory("newer");
            var propertiesFile = Path.Combine(newer.CreateSubdirectory("attch").FullName, "Game.exe-1234.txt");
            File.WriteAllText(propertiesFile, "Name: Game\r\nInternalVersion: 1.2.3\r\n");
            older.LastWriteTime = DateTime.Now.AddHours(-1);

            var report = ReportCreator.Create(new CrashDataLocator());

            Assert.Equal(newer.FullName, report.CrashDirectory.FullName);
            Assert.Equal("1.2.3", report.ProductId);
            // The client id is expected to be 40 characters and, as the second Create shows, the
            // same on every call.
            Assert.Equal(40, report.ClientId.Length);
            Assert.Equal(report.ClientId, ReportCreator.Create(new CrashDataLocator()).ClientId);

            // Ordinal order puts attch/... before sysinfo.json. The expected lines include
            // sysinfo.json, which Create must add, but not checksum.sha256 itself.
            var expectedLines = new[] { "attch/Game.exe-1234.txt", "sysinfo.json" }
                .Select(path => Sha256(Path.Combine(newer.FullName, path)) + "  " + path);
            Assert.Equal(expectedLines, File.ReadAllLines(Path.Combine(newer.FullName, "checksum.sha256")));
        }

        [Fact]
        public void Create_falls_back_to_unknown_version_and_replaces_a_malformed_client_id()
        {
            TestLocalAppData.EmptyReportQueue().CreateSubdirectory("report");
            // A stored id of the wrong length must be replaced, and the new id written back over
            // the file.
            File.WriteAllText(WellKnownPaths.CrashClientIdFilePath, "too short");

            var report = ReportCreator.Create(new CrashDataLocator());

            Assert.Equal("unknown", report.ProductId);
            Assert.Equal(40, report.ClientId.Length);
            Assert.Equal(report.ClientId, File.ReadAllText(WellKnownPaths.CrashClientIdFilePath));
        }

        [Fact]
        public void Create_throws_when_the_queue_holds_no_report()
        {
            TestLocalAppData.EmptyReportQueue();

            Assert.Throws<DirectoryNotFoundException>(() => ReportCreator.Create(new CrashDataLocator()));
        }

        [Fact]
        public void Clean_deletes_only_reports_older_than_30_days()
        {
            var queue = TestLocalAppData.EmptyReportQueue();
            var old = queue.CreateSubdirectory("old");
            var fresh = queue.CreateSubdirectory("fresh");
            var looseFile = Path.Combine(queue.FullName, "loose.txt");
            File.WriteAllText(looseFile, "");
            // 31 and 29 days fall on either side of the 30-day limit. The loose file is old too,
            // but it must survive because it is not a report directory.
            File.SetLastWriteTime(looseFile, DateTime.Now.AddDays(-31));
            old.LastWriteTime = DateTime.Now.AddDays(-31);
            fresh.LastWriteTime = DateTime.Now.AddDays(-29);

            OldReportCleaner.Clean();

            Assert.False(Directory.Exists(old.FullName));
            Assert.True(Directory.Exists(fresh.FullName));
            Assert.True(File.Exists(looseFile));
        }

        [Fact]
        public void Loggers_on_different_threads_write_whole_lines_to_the_shared_log()
        {
            TestLocalAppData.EmptyReportQueue();
            // Eight messages, one per thread, each made of 100 copies of one letter from a to h.
            var messages = Enumerable.Range(0, 8).Select(thread => new string((char) ('a' + thread), 100)).ToArray();

            Parallel.ForEach(messages, message =>
            {
                var logger = LogManager.GetLogger(typeof(PreparationTests));
                for (var line = 0; line < 500; line++)
                {
                    logger.Info(message);
                }
            });

            // FileShare.ReadWrite lets the log be opened while another handle may still hold it
            // for writing.
            using (var reader = new StreamReader(new FileStream(
                WellKnownPaths.CrashReporterLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var lines = reader.ReadToEnd().Split('\n');
                // A line counts only when it ends with | and the whole message right before \n, so
                // any interleaved or torn write lowers a count below 500.
                Assert.All(messages, message => Assert.Equal(500, lines.Count(line => line.EndsWith("|" + message))));
            }
        }

        private static string Sha256(string path)
        {
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLower();
            }
        }
    }
}
