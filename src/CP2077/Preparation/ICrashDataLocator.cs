/*
 * Contract for finding the directory that holds crash data.
 */
using System.IO;

namespace Garnorex.Reporter.CP2077.Preparation
{
    internal interface ICrashDataLocator
    {
        DirectoryInfo LocateCrashDataDirectory();
    }
}
