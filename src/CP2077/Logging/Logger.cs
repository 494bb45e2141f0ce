/*
 * Writes each message to the debug trace listeners and to one shared append-only log file. Every
 * level method passes its text to Log, which builds a pipe-separated line. Log then takes a static
 * lock, opens the file writer on first use and reuses that writer for all Logger instances. No
 * level filtering is done, so Trace and Debug lines reach the file as well.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using Garnorex.Reporter.CP2077.Preparation;

namespace Garnorex.Reporter.CP2077.Logging
{
    internal class Logger
    {
        private readonly string _loggerName;
        /// <summary>
        /// The writer is static and shared by all loggers, and so is the _lock that guards it, so
        /// loggers on different threads are serialized against one another.
        /// </summary>
        private static TextWriter _textWriter;
        private FileStream _logStream;
        private static readonly object _lock = new object();

        public Logger(string loggerName)
        {
            _loggerName = loggerName;
        }

        public void Fatal(string message)
        {
            Log(LogLevel.Fatal, message);
        }

        public void Fatal(Exception exception, string message)
        {
            // The exception overloads put the exception's ToString, with its stack trace, on the
            // lines after the message.
            Log(LogLevel.Fatal, $"{message}\r\n{exception}");
        }

        public void Error(string message)
        {
            Log(LogLevel.Error, message);
        }

        public void Error(Exception exception, string message)
        {
            Log(LogLevel.Error, $"{message}\r\n{exception}");
        }

        public void Warn(string message)
        {
            Log(LogLevel.Warn, message);
        }

        public void Warn(Exception exception, string message)
        {
            Log(LogLevel.Warn, $"{message}\r\n{exception}");
        }

        public void Info(string message)
        {
            Log(LogLevel.Info, message);
        }

        public void Debug(string message)
        {
            Log(LogLevel.Debug, message);
        }

        public void Trace(string message)
        {
            Log(LogLevel.Trace, message);
        }

        private void Log(LogLevel logLevel, string message)
        {
            // A line reads timestamp|LEVEL|loggerName|message, so an Info call on a logger named
            // A.B gives '<time>|INFO|A.B|text'. The timestamp uses invariant culture, so its
            // format does not change with the user's locale.
            var fullMessage = string.Format(
                "{0}|{1}|{2}|{3}", 
                DateTimeOffset.Now.ToString(CultureInfo.InvariantCulture),
                logLevel.ToString().ToUpperInvariant(),
                _loggerName,
                message);

            // Trace output is written outside the lock, so across threads its order can differ
            // from the order in the file.
            System.Diagnostics.Trace.WriteLine(fullMessage);

            lock (_lock)
            {
                if (_textWriter == null)
                {                    
                    // Append mode keeps the lines of earlier runs, and ReadWrite sharing lets
                    // other handles open the file while this one is held.
                    _logStream = new FileStream(WellKnownPaths.CrashReporterLog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                    // AutoFlush pushes each line to disk at once; the writer is never flushed or
                    // closed anywhere else in this class.
                    _textWriter = new StreamWriter(_logStream) {AutoFlush = true};
                }

                _textWriter.WriteLine(fullMessage);
            }
        }
    }
}
