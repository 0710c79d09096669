// Stand-in for the Android platform (see Phone.cs): Android.OS.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A thread that runs posted work in the order it falls due. The phone has one, its UI thread.
    /// </summary>
    public sealed class Looper
    {
        private readonly List<(long Due, long Order, Action Work)> queue = new List<(long, long, Action)>();
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private readonly Thread thread;
        private long order;

        [ThreadStatic]
        private static Looper current;

        public static Looper MainLooper => AndroidStandIn.Phone.Current.MainLooper;

        public static Looper MyLooper() => current;

        internal Looper(string name, Action<Exception> onCrash)
        {
            thread = new Thread(() => Loop(onCrash)) { IsBackground = true, Name = name };
            thread.Start();
        }

        internal bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Post(Action work, long delayMillis = 0)
        {
            lock (queue)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), order++, work));
                Monitor.Pulse(queue);
            }
        }

        internal void Remove(Action work)
        {
            lock (queue)
            {
                queue.RemoveAll(entry => entry.Work == work);
            }
        }

        /// <summary>
        /// Runs the work on this thread and waits for it; an exception comes back to the caller.
        /// </summary>
        internal void Run(Action work)
        {
            if (IsCurrentThread)
            {
                work();
                return;
            }
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { work(); }
                    catch (Exception e) { failure = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                {
                    throw new TimeoutException("The UI thread did not answer within a minute.");
                }
            }
            if (failure != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        private void Loop(Action<Exception> onCrash)
        {
            current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Action work;
                lock (queue)
                {
                    while (true)
                    {
                        long now = clock.ElapsedMilliseconds;
                        int next = -1;
                        for (int i = 0; i < queue.Count; i++)
                        {
                            if (next < 0 || queue[i].Due < queue[next].Due || (queue[i].Due == queue[next].Due && queue[i].Order < queue[next].Order))
                            {
                                next = i;
                            }
                        }
                        if (next >= 0 && queue[next].Due <= now)
                        {
                            work = queue[next].Work;
                            queue.RemoveAt(next);
                            break;
                        }
                        Monitor.Wait(queue, next < 0 ? Timeout.Infinite : (int)Math.Min(int.MaxValue, queue[next].Due - now));
                    }
                }
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // The exception goes to onCrash and the loop carries on with the next work. On
                    // Android, an uncaught exception on the main thread ends the app's process.
                    onCrash(e);
                }
            }
        }

        /// <summary>
        /// Lets awaited work continue on the looper's thread, as on Android's UI thread.
        /// </summary>
        private class LooperContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Run(() => d(state));
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        /// <summary>
        /// On a thread without a looper, this falls back to the main looper. Android's
        /// parameterless Handler throws there instead.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Post(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            looper.Remove(action);
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public static class Build
    {
        /// <summary>
        /// SdkInt always reports P (28) here, not the running device's version, so code that
        /// branches on O (26) takes the newer path.
        /// </summary>
        public static class VERSION
        {
            /// <summary>
            /// The phone's Android version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}
