/*
 * Returns the directory holding the file of the executing assembly, taken from that assembly's
 * location.
 */
using System.IO;
using System.Reflection;

namespace Garnorex.Reporter.CP2077.Helpers
{
    internal static class CurrentExecutableDirectoryHelper
    {
        public static string GetCurrentExecutableDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
