/*
 * Hands out a new Logger, named by the type's full name, on every call.
 */
using System;

namespace Garnorex.Reporter.CP2077.Logging
{
    internal static class LogManager
    {
        public static Logger GetLogger(Type type)
        {
            return new Logger(type.FullName);
        }
    }
}
