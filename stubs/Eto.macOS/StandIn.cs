// Stand-in for Eto's Mac platform: the user's part. What the headless platform shows is printed
// to standard output and kept in Log; the answers a user would give come from a queue that only a
// test or a driver fills.
using System;
using System.Collections.Generic;
using Eto.Forms;

namespace Eto.Mac
{
    public static class StandIn
    {
        static readonly LinkedList<object> answers = new LinkedList<object>();

        /// <summary>Every line printed: window screens, message boxes with their answer, dialogs, prints, opened urls.</summary>
        public static List<string> Log { get; } = new List<string>();

        /// <summary>
        /// Queues a user's answer: a path (string) for an open/save/folder dialog, a DialogResult for
        /// a print dialog, message box or file dialog, or an Action run inside the next modal window
        /// right after it is shown.
        /// </summary>
        public static void Answer(object answer)
        {
            lock (answers)
                answers.AddLast(answer);
        }

        /// <summary>Clears the queued answers and the log.</summary>
        public static void Reset()
        {
            lock (answers)
                answers.Clear();
            lock (Log)
                Log.Clear();
            UiLoop.QuitRequested = false;
        }

        /// <summary>
        /// Makes the calling thread the UI thread (with the stand-in SynchronizationContext installed
        /// while it pumps) and runs queued UI work and timer ticks until until() is true, or, without
        /// until, until no work is left (no queued work, no due tick, no async void method started on
        /// the loop still running). Returns whether that happened within timeoutMs.
        /// </summary>
        public static bool Pump(Func<bool> until = null, int timeoutMs = 10000)
        {
            return UiLoop.Run(until, timeoutMs);
        }

        // The next answer, taken only if it fits (else left for a later dialog); null if none.
        internal static object Take(Func<object, bool> fits)
        {
            lock (answers)
            {
                if (answers.First == null || !fits(answers.First.Value))
                    return null;
                var answer = answers.First.Value;
                answers.RemoveFirst();
                return answer;
            }
        }

        internal static void Say(string line)
        {
            lock (Log)
                Log.Add(line);
            Console.WriteLine(line);
        }
    }
}
