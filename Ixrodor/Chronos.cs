using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixrodor
{
    public static class Chronos
    {
        // Discrete-Event Simulation
        // Chronos shares a common timeline with Ixrodor.Threading.Chronology.
        // These classes pretend that their times are real-times, and progress
        // their clock to the next timing event when an auto-progressing thread
        // detects that most other threads are waiting for next timing event.
        public static readonly DateTime OriginTime = DateTime.Now;

        public static DateTime Now => DateTime.Now;

        public static DateTime UtcNow => DateTime.UtcNow;

        // If PartialOrderExecution is true, developers can assume the program
        // execution is partially order-insensitive from the internal nature of
        // program.
        public static bool PartialOrderExecution = false;

        // Time Variants Dispatchings

        private static readonly List<Thread> workers = new List<Thread>();
        private static int dispatchingThread = 0;

        public static bool AutoProgressing
        {
            // We assume reading boolean is atomic (Important: 32bit)...
            get => ticker != null;
            set
            {
                if (value && ticker == null)
                {
                    // Set the auto-finalization state at the time after start up.
                    autoFinalize = false;
                    ticker = new Thread(undertakeProgress);
                    // The barrier publishes the new ticker and the cleared autoFinalize before the
                    // thread starts, because the loop exits as soon as it reads a ticker that is
                    // not itself.
                    Thread.MemoryBarrier();
                    ticker.Start();
                }
                else if (!value && ticker != null)
                {
                    var t = ticker;
                    ticker = null;
                    // Join waits for the ticker to see the null and leave its loop, so no two
                    // tickers run at once when it is restarted.
                    t.Join();
                }
            }
        }

        public static bool AutoFinalizing
        {
            get => autoFinalize;
            set
            {
                // The flag can be set only while a ticker runs, and each start resets it to false.
                if (ticker == null)
                    return;
                autoFinalize = value;
            }
        }

        private static bool HasThreadState(this Thread thread, ThreadState state) =>
            (thread.ThreadState & state) == state;

        // This routine repeats a simple progress routine:
        // 1. Take a snapshot of thread states.
        // 2. If the ticker concludes that the world is at a quiesent state enough
        //    to progress world time on a small step, then update the current
        //    time to share on the common timeline.
        // The method used in the step 2 is:
        // A. If threads which have full guarantee progression progress on a Time::Variant
        //    (body of WaitForSignal is passed, and they are still running in Time::Variant),
        //    keep Chronos's clock steady.
        // B. If there exist any thread which seems to be running outside of Time::Variant,
        //    then keep ticking the clock and give a possibility of the thread
        //    proceeding the block of Time::Variant.
        private static void undertakeProgress()
        {
            var takenClock  = Thread.CurrentThread;
            takenClock.Name = "Chronos Time Proressing Thread";
            takenClock.IsBackground = false;
            takenClock.Priority     = ThreadPriority.Lowest;

            var awaiters = 0;
            // The loop runs only while this thread is still the ticker; setting AutoProgressing to
            // false swaps ticker to null, which ends the loop at the next check, at most about 5
            // ms later.
            for (; ticker == takenClock; Thread.Sleep(5))
            {
                Thread[] subordinates;
                lock (workers)
                    subordinates = workers.ToArray();
                var awaiterInvarians = 0;
                var queuedInvarians  = 0;
                var runningInvariant = false;
                foreach (var thread in subordinates)
                {
                    if (thread == takenClock) continue; // The progress ticking thread itself.
                    // Stopped threads are removed for good, so the worker list does not keep
                    // growing.
                    if (thread.HasThreadState(ThreadState.Stopped))
                    {
                        lock (workers)
                            workers.Remove(thread);
                    }
                    else if (!thread.HasThreadState(ThreadState.Unstarted))
                    {
                        if (thread.HasThreadState(ThreadState.WaitSleepJoin))
                        {
                            // A blocked thread not listed by Chronology is waiting on something
                            // outside simulated time, such as a lock or a real sleep, and moving
                            // the clock could reorder its work.
                            if (Threading.Chronology.IsThreadWaiting(thread))
                                awaiterInvarians++;
                            else
                                queuedInvarians++;
                        }
                        else
                            runningInvariant = true;
                    }
                    // Skip the unstarted thread.
                }

                if (!runningInvariant)
                {
                    // A queued work item that has not started yet may still schedule events, so no
                    // decision is made and the awaiter count is kept.
                    if (dispatchingThread > 0)   // There is dispatch-pending.
                        continue;
                    else if (queuedInvarians > 0)
                        awaiters = 0;   // Some thread is waiting outside of Chronology.
                    else if (awaiterInvarians > 0)
                    {
                        awaiters++;
                        // The clock moves only after three polls in a row, about 15 ms, find every
                        // thread waiting inside Chronology, so a thread that was just woken has
                        // time to leave the Stopped, Unstarted or WaitSleepJoin states before time
                        // jumps again.
                        if (awaiters < 3)
                            continue;
                        awaiters = 0;

                        // Debugging Routine...
                        Console.Write("{0}\r", until - Threading.Chronology.Now);

                        // Hurry to tick up since there is no progress in the last duration.
                        Threading.Chronology.ProgressTime();

                        // Goal: Exit the loop.
                        if (Threading.Chronology.Now >= until) break;
                    }
                    else if (autoFinalize)
                    {
                        break;
                    }
                }
                else awaiters = 0;
            }
            Console.WriteLine("CHRONOS: Exit Progress Thread");
            // The field is cleared only if it still holds this thread, so a ticker started after
            // this one is not lost.
            Interlocked.CompareExchange(ref ticker, null, takenClock);
        }

        private static Thread ticker = null;
        private static DateTime until = DateTime.MaxValue;

        // True when a last thread terminates.
        private static volatile bool autoFinalize = false;

        // Enlarge the time on Now.
        public static void Progress(TimeSpan time)
        {
            until = Threading.Chronology.Now + time;
            AutoProgressing = true;
            // The caller leaves the watched set while it blocks here, then joins again once the
            // ticker has stopped.
            UnregisterSelfThread();
            // AutoProgressing turns false when the ticker exits, either on reaching until or on
            // auto-finalization.
            while (AutoProgressing)
                Thread.Sleep(100);
            RegisterSelfThread();
        }

        public static void Progress()
        {
            if (Threading.Chronology.ProgressTime() > TimeSpan.Zero)
                Console.Write("\r[{0:HH:mm:ss}] {1}|", Threading.Chronology.Now, Threading.Chronology.Now - OriginTime);
        }

        // Those threads that access logical timing elements must be registered.
        public static void RegisterSelfThread()
        {
        }

        public static void UnregisterSelfThread()
        {
        }

        public static Thread CreateThread(ParameterizedThreadStart start) => new Thread(start);

        public static Thread CreateThread(ThreadStart start) => new Thread(start);

        public static EventWaitHandle CreateAutoResetEvent(bool initialState) => new AutoResetEvent(initialState);

        public static EventWaitHandle CreateManualResetEvent(bool initialState) => new ManualResetEvent(initialState);

        /// <summary>
        /// Gives up the rest of the time slice, for polling loops.
        /// </summary>
        public static void Sleep() => Thread.Sleep(1);

        public static void Sleep(TimeSpan timeout) => Thread.Sleep(timeout);

        public static void Sleep(int millisecondsTimeout) => Thread.Sleep(millisecondsTimeout);

        public static void QueueUserWorkItem(WaitCallback callback, Object state) => ThreadPool.QueueUserWorkItem(callback, state);

        public static void QueueUserWorkItem(WaitCallback callback) => ThreadPool.QueueUserWorkItem(callback);

        private static void DispatchingUserWorkItem() => Interlocked.Increment(ref dispatchingThread);

        private static void DispatchedUserWorkItem()
        {
            RegisterSelfThread();
            Interlocked.Decrement(ref dispatchingThread);
        }
    }
}
