/*
 * Builds fixed paths in a folder under the user's local application data: a report queue
 * directory, the client id file and the crash reporter log.
 */
using System;
using System.IO;

namespace Garnorex.Reporter.CP2077.Preparation
{
    internal static class WellKnownPaths
    {
        /// <summary>
        /// This initializer must stay above the others, because static initializers run in text
        /// order and the paths below read this value.
        /// </summary>
        private static string RedEngineLocalAppData { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "REDEngine");


        public static string ReportQueueDirectoryPath { get; } = Path.Combine(RedEngineLocalAppData, "ReportQueue");

        public static string CrashClientIdFilePath { get; } = Path.Combine(RedEngineLocalAppData, "CrashClientId.txt");

        public static string CrashReporterLog { get; } = Path.Combine(RedEngineLocalAppData, "CrashReporter.log");
        
    }
}
