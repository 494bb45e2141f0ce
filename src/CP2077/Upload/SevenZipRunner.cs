/*
 * Maps a SevenZipCommand to 7-Zip's command letter and joins it with the caller's arguments into
 * one encoded command line. It then runs 7z.exe from the reporter's directory without a window and
 * blocks until the process finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Garnorex.Reporter.CP2077.Helpers;

namespace Garnorex.Reporter.CP2077.Upload
{
    /// <summary>
    /// Runs the 7z.exe that ships beside the reporter and waits for it.
    /// </summary>
    internal static class SevenZipRunner
    {
        /// <summary>
        /// Throws when 7-Zip exits with a code other than 0, warnings included.
        /// </summary>
        public static void Run(SevenZipCommand command, params string[] arguments)
        {
            string commandName;
            // Only Add is mapped; any other value throws before a process is started.
            switch (command)
            {
                case SevenZipCommand.Add:
                    commandName = "a";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(CurrentExecutableDirectoryHelper.GetCurrentExecutableDirectory(), "7z.exe"),
                Arguments = ArgumentEncoding.EncodeCommandLineArguments(new[] { commandName }.Concat(arguments)),
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(startInfo))
            {
                // ExitCode can only be read after the process has exited.
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"7-Zip exited with code {process.ExitCode}.");
                }
            }
        }
    }
}
