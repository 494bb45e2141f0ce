/*
 * Times a labelled stretch of code from Start until Dispose. It records the elapsed whole
 * milliseconds under the label in a dictionary the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Garnorex.Reporter.CP2077.Logging;

namespace Garnorex.Reporter.CP2077.Helpers
{
    public sealed class Benchmark : IDisposable
    {
        private readonly string _label;
        private readonly Dictionary<string, long> _container;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        private Benchmark(string label, Dictionary<string, long> container)
        {
            _label = label;
            _container = container;
            _stopwatch.Start();
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            // Dictionary.Add throws if the label is already present, so each label can be recorded
            // only once per dictionary.
            _container.Add(_label, _stopwatch.ElapsedMilliseconds);
        }

        public static Benchmark Start(string label, Dictionary<string, long> container)
        {
            return new Benchmark(label, container);
        }
    }
}
