/*
 * Holds a prepared crash report: its data directory, client id and product id.
 */
using System.IO;

namespace Garnorex.Reporter.CP2077.Preparation
{
    internal class Report
    {
        public DirectoryInfo CrashDirectory { get; set; }

        public string ClientId { get; set; }

        public string ProductId { get; set; }
    }
}
