using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Runs work on the thread of the GTK main loop.
    /// </summary>
    public static class ThreadManager
    {
        [DllImport("libglib-2.0.so.0")]
        private static extern bool g_main_context_acquire(IntPtr context);

        [DllImport("libglib-2.0.so.0")]
        private static extern void g_main_context_release(IntPtr context);

        /// <summary>
        /// Calls the function directly when this thread owns the main context or no loop holds it;
        /// otherwise queues it on the loop's thread and waits for its value. An exception thrown
        /// there is thrown here again.
        /// </summary>
        public static T InvokeAndReturn<T>(Func<T> function)
        {
            var context = GLib.MainContext.Default.Handle;
            if (g_main_context_acquire(context))
            {
                try
                {
                    return function();
                }
                finally
                {
                    g_main_context_release(context);
                }
            }

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                GLib.Idle.Add(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }

                    done.Set();
                    return false;
                });
                done.Wait();
            }

            error?.Throw();
            return result;
        }
    }
}
