// Stand-in for Eto's Mac platform: the UI run loop (what NSApplication's run loop does on a Mac).
// Work posted to its SynchronizationContext, Application.AsyncInvoke/Invoke and UITimer ticks are
// queued and run by whichever thread runs the loop: Application.Run, a modal window, or StandIn.Pump.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Eto.Mac
{
    internal static class UiLoop
    {
        internal sealed class Ticker
        {
            internal TimeSpan Interval;
            internal DateTime Due;
            internal Action Tick;
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref operations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
                lock (gate)
                    Monitor.PulseAll(gate);
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> work = new Queue<Action>();
        static readonly List<Ticker> timers = new List<Ticker>();
        static readonly SynchronizationContext context = new Context();
        // async void methods started on the UI thread and not yet finished
        static int operations;
        [ThreadStatic] static int pumping;

        /// <summary>The thread that created the Application.</summary>
        internal static Thread MainThread;
        internal static volatile bool QuitRequested;

        internal static bool IsUIThread => Thread.CurrentThread == MainThread || pumping > 0 || SynchronizationContext.Current == context;

        /// <summary>No queued work, no async void method pending and no timer due.</summary>
        internal static bool Idle
        {
            get
            {
                lock (gate)
                    return work.Count == 0 && Volatile.Read(ref operations) == 0 && !timers.Any(t => t.Due <= DateTime.UtcNow);
            }
        }

        internal static void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action inline on the UI thread; from another thread, queues it and waits.</summary>
        internal static void Invoke(Action action)
        {
            if (IsUIThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        internal static void Start(Ticker ticker)
        {
            lock (gate)
            {
                ticker.Due = DateTime.UtcNow + ticker.Interval;
                timers.Add(ticker);
                Monitor.PulseAll(gate);
            }
        }

        internal static void Stop(Ticker ticker)
        {
            lock (gate)
                timers.Remove(ticker);
        }

        /// <summary>
        /// Runs queued work and timer ticks until until() is true (without until: until Idle);
        /// false if timeoutMs (negative: none) passed first. Meanwhile the calling thread is the UI
        /// thread, with the loop's SynchronizationContext installed.
        /// </summary>
        internal static bool Run(Func<bool> until, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            return AsUIThread(() =>
            {
                while (true)
                {
                    if (until != null ? until() : Idle)
                        return true;
                    var left = timeoutMs < 0 ? 100 : timeoutMs - clock.ElapsedMilliseconds;
                    if (left <= 0)
                        return false;
                    RunOne((int)Math.Min(left, 100));
                }
            });
        }

        /// <summary>Runs the work queued now (Application.RunIteration).</summary>
        internal static void RunIteration()
        {
            int count;
            lock (gate)
                count = work.Count;
            AsUIThread(() =>
            {
                for (int i = 0; i < count && RunOne(0); i++) { }
                return true;
            });
        }

        /// <summary>
        /// Runs code as the UI thread: the loop's SynchronizationContext is installed meanwhile, so
        /// awaits come back to the loop; the previous one is restored after (a test's own awaits
        /// must not wait for a loop nobody runs).
        /// </summary>
        internal static T AsUIThread<T>(Func<T> code)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            pumping++;
            try
            {
                return code();
            }
            finally
            {
                pumping--;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // Runs one queued item, else one due timer tick, waiting up to waitMs for either.
        static bool RunOne(int waitMs)
        {
            Action next = null;
            lock (gate)
            {
                if (work.Count == 0 && waitMs > 0)
                {
                    var now = DateTime.UtcNow;
                    var wait = timers.Count == 0 ? waitMs : Math.Min(waitMs, (int)Math.Max(0, timers.Min(t => (t.Due - now).TotalMilliseconds)));
                    if (wait > 0)
                        Monitor.Wait(gate, wait);
                }
                if (work.Count > 0)
                    next = work.Dequeue();
                else
                {
                    var now = DateTime.UtcNow;
                    var due = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                    if (due != null)
                    {
                        due.Due = now + due.Interval;
                        next = due.Tick;
                    }
                }
            }
            next?.Invoke();
            return next != null;
        }
    }
}
