/*
 * Logging severities, ordered from Fatal at zero up to Trace, the most verbose, at five.
 */
namespace Garnorex.Reporter.CP2077.Logging
{
    internal enum LogLevel
    {
        Fatal = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        Trace = 5
    }
}
