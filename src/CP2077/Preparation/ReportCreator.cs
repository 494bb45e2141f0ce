/*
 * Builds a crash Report for the directory that the locator returns. It reads the game version from
 * a properties file, then loads or creates a client id that persists between runs. It then writes
 * system information and a checksum into that directory. A failure in the version step or either
 * writer step is logged and the report is still returned, with the version set to 'unknown'. The
 * client id step has no catch, so an I/O error there propagates out of Create.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Garnorex.Reporter.CP2077.Helpers;
using Garnorex.Reporter.CP2077.Logging;


namespace Garnorex.Reporter.CP2077.Preparation
{
    internal static class ReportCreator
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(ReportCreator));

        static readonly RNGCryptoServiceProvider
            RNGCryptoServiceProvider = new RNGCryptoServiceProvider();

        public static Report Create(ICrashDataLocator crashDataLocator)
        {
            Logger.Info("Report creator has been invoked.");

            var crashDataDirectory = crashDataLocator.LocateCrashDataDirectory();

            Logger.Info($"Matching crash data directory: '{crashDataDirectory}'.");

            if (!TryResolveGameVersion(crashDataDirectory, out var gameVersion))
            {
                Logger.Warn("Game version could not be resolved. Overriding with 'unknown'.");
                gameVersion = "unknown";
            }

            var clientId = ResolveClientId();

            try
            {
                // Each writer step has its own try, so a failure in one still lets the other run.
                SystemInformationCollector.AddSystemInformation(crashDataDirectory);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Could not get system information.");
            }

            try
            {
                ChecksumGenerator.AddChecksum(crashDataDirectory);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Could not create a signature.");
            }

            Logger.Info($"Crash report summary: [Data directory: {crashDataDirectory.FullName}] [ClientId: {clientId}] [ProductVersion: {gameVersion}]");

            // ProductId carries the resolved game version string.
            return new Report
            {
                CrashDirectory = crashDataDirectory,
                ClientId = clientId,
                ProductId = gameVersion
            };
        }

        /// <summary>
        /// Reads the first file that the 'attch' subfolder returns for the pattern *.exe-*.txt and
        /// takes the first line starting with 'InternalVersion: ', compared case-insensitively.
        /// Every failure path logs and returns false with gameVersion null. This includes a missing
        /// subfolder, where GetFiles throws and the catch handles it.
        /// </summary>
        private static bool TryResolveGameVersion(DirectoryInfo crashDataDirectory, out string gameVersion)
        {
            try
            {
                var attachDirectory = new DirectoryInfo(Path.Combine(crashDataDirectory.FullName, "attch"));
                var propertiesFile =
                    attachDirectory.GetFiles("*.exe-*.txt").FirstOrDefault();

                if (propertiesFile == null)
                {
                    Logger.Warn("Could not find crash properties file.");
                    gameVersion = null;
                    return false;
                }

                var fileLines = File.ReadAllLines(propertiesFile.FullName);
                string versionLineMarker = "InternalVersion: ";
                var versionLine =
                    fileLines.FirstOrDefault(line => line.StartsWith(versionLineMarker, StringComparison.OrdinalIgnoreCase));

                if (versionLine == null)
                {
                    Logger.Warn("Could not find game version line in properties file.");
                    gameVersion = null;
                    return false;
                }

                // The version is the rest of the line after the marker, so 'InternalVersion:
                // 1.2.3' gives '1.2.3'. Trailing text is kept as it is, and a line holding only
                // the marker leaves an empty remainder for the check below.
                var gameVersionStr = versionLine.Substring(versionLineMarker.Length);

                if (gameVersionStr.IsNullOrWhiteSpace())
                {
                    Logger.Warn("Game version string is null or contains only white space.");
                    gameVersion = null;
                    return false;
                }

                Logger.Info($"Game version has been resolved to: '{gameVersionStr}'.");
                gameVersion = gameVersionStr;
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "There was a problem when trying to resolve game version.");
                gameVersion = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the id cached in the client id file. When the file is absent, or its content is
        /// not exactly uidLength characters, it creates a new id, saves it over the file and
        /// returns it.
        /// </summary>
        private static string ResolveClientId()
        {
            string uid;

            var crashClientIdFile = new FileInfo(WellKnownPaths.CrashClientIdFilePath);

            Logger.Info($"Looking for ClientId in '{crashClientIdFile.FullName}'.");

            int uidBytesLength = 20;

            // The local function assigns the captured uid, which is how uid is definitely set on
            // every path to the return.
            void GenerateNewUid()
            {
                uid = GenerateRandomString(uidBytesLength);
                File.WriteAllText(crashClientIdFile.FullName, uid);
                Logger.Info($"Generated new ClientId: '{uid}' and saved to file.");
            }

            // Each random byte becomes two hex digits, so 20 bytes give a 40-character id.
            int uidLength = uidBytesLength * 2;

            if (!crashClientIdFile.Exists)
            {
                Logger.Info("ClientId file was not found.");
                GenerateNewUid();
            }
            else
            {
                Logger.Info("ClientId file exists. Trying to read cached id.");
                uid = File.ReadAllText(crashClientIdFile.FullName);

                // Only the length is checked, so any 40-character content is accepted as the id. A
                // cached id followed by a newline is 41 characters and forces a new one.
                if (uid.Length != uidLength)
                {
                    Logger.Info("ClientId length mismatch.");
                    GenerateNewUid();
                }
            }

            Logger.Info($"ClientId resolved to '{uid}'.");

            return uid;
        }

        private static string GenerateRandomString(int bytesLength)
        {
            byte[] randomNumber = new byte[bytesLength];

            RNGCryptoServiceProvider.GetBytes(randomNumber);

            // BitConverter gives text like 'AB-01'; removing the dashes and lowercasing turns the
            // bytes 0xAB, 0x01 into 'ab01'.
            return BitConverter.ToString(randomNumber).Replace("-", "").ToLower();
        }
    }
}
