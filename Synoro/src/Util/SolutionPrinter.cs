/*
 * Queues best-solution reports from any thread and prints them to the console from one background
 * thread, in batches about every 100 ms. Add appends entries under mEntriesLock. Print swaps the
 * list out under the same lock and writes outside it, so producers wait only for the swap. Start
 * has to run before Stop or Dispose, because Stop joins mThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Synoro.Core.Internal;

namespace Synoro.Util
{
    class SolutionPrinter : IDisposable
    {
        struct Entry
        {
            public Entry(double time, ManagedSolution solution, ManagedSolvingUnit unit)
            {
                Time = time;
                Solution = solution;
                Unit = unit;
            }

            public double Time;
            public ManagedSolution Solution;
            public ManagedSolvingUnit Unit;
        }

        List<Entry> mEntries = new List<Entry>(1000);
        readonly object mEntriesLock = new object();
        Thread mThread;
        EventWaitHandle mStopEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        void Print()
        {
            List<Entry> entries;
            lock (mEntriesLock)
            {
                if (mEntries.Count == 0)
                {
                    return;
                }
                // Swapping in a fresh list lets console writing happen outside the lock; an empty
                // queue returns early without allocating a new list.
                entries = mEntries;
                mEntries = new List<Entry>(1000);
            }
            foreach (Entry entry in entries)
            {
                Console.Write("New best solution found");
                if (entry.Unit != null)
                {
                    Console.Write(" by " + entry.Unit.Name);
                }
                // The invariant culture keeps the decimal point fixed whatever the machine locale,
                // so 1.5 prints as 1.5.
                Console.WriteLine(" (time: " + entry.Time.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
                Console.WriteLine(entry.Solution);
                Console.WriteLine();
            }
        }

        public void Add(double time, ManagedSolution solution, ManagedSolvingUnit unit)
        {
            lock (mEntriesLock)
            {
                mEntries.Add(new Entry(time, solution, unit));
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void Start()
        {
            mThread = new Thread(() =>
            {
                bool stopping;
                do
                {
                    // WaitOne returns true once Stop signals and false after the 100 ms timeout.
                    // Print still runs after the signal, so entries queued before that final Print
                    // are still written.
                    stopping = mStopEvent.WaitOne(100);
                    Print();
                } while (!stopping);
            });
            mThread.Start();
        }

        public void Stop()
        {
            mStopEvent.Set();
            mThread.Join();
        }
    }
}
