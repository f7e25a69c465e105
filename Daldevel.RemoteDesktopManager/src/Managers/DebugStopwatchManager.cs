using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DebugStopwatchManager
    {
        /// <summary>
        /// Times the work until the returned object is disposed, then logs the elapsed time at
        /// debug level. With logStart, the start is logged too.
        /// </summary>
        public static IDisposable Create(string name, bool logStart)
        {
            if (logStart)
            {
                LogManager.LogDebug($"{name} started");
            }

            return new DebugStopwatch(name);
        }

        private sealed class DebugStopwatch : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public DebugStopwatch(string name)
            {
                this.name = name;
            }

            public void Dispose()
            {
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                    LogManager.LogDebug($"{name} took {stopwatch.ElapsedMilliseconds} ms");
                }
            }
        }
    }
}
