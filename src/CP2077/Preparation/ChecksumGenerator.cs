/*
 * Hashes every file under a crash directory with SHA-256 and writes the results to checksum.sha256
 * at its root, in the layout sha256sum can check. AddChecksum lists and sorts the files, and
 * ComputeSha256 hashes each one as the list is turned into text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Garnorex.Reporter.CP2077.Preparation
{
    internal static class ChecksumGenerator
    {
        private const string ChecksumFileName = "checksum.sha256";

        /// <summary>
        /// Writes checksum.sha256 in sha256sum's format, one line for each other file of the
        /// directory and its subdirectories, sorted by relative path.
        /// </summary>
        public static void AddChecksum(DirectoryInfo crashDataDirectory)
        {
            var checksumFilePath = Path.Combine(crashDataDirectory.FullName, ChecksumFileName);

            // The existing checksum file is left out so a rerun does not hash it. Each path drops
            // the directory prefix and its separator, so C:\q\r\attch\a.txt under C:\q\r becomes
            // attch/a.txt.
            var lines = crashDataDirectory.GetFiles("*", SearchOption.AllDirectories)
                .Where(file => file.FullName != checksumFilePath)
                .Select(file => new
                {
                    File = file,
                    RelativePath = file.FullName.Substring(crashDataDirectory.FullName.Length + 1)
                        .Replace(Path.DirectorySeparatorChar, '/')
                })
                .OrderBy(entry => entry.RelativePath, StringComparer.Ordinal)
                .Select(entry => $"{ComputeSha256(entry.File)}  {entry.RelativePath}\n");

            File.WriteAllText(checksumFilePath, string.Concat(lines));
        }

        private static string ComputeSha256(FileInfo file)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = file.OpenRead())
            {
                // Dashed uppercase hex such as AB-01 becomes ab01.
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}
