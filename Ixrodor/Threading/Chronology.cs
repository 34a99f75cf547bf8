using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixrodor.Threading // Hiden Class, Chronology
{
    // A record of signal to push annotated with its time.
    internal class ScheduledEvent : IComparable<ScheduledEvent>
    {
        public DateTime Time;
        public EventWaitHandleEx Event;   // Instant time only if it is null...

        public ScheduledEvent(DateTime time, EventWaitHandleEx signal)
        {
            Time = time;
            Event = signal;
        }

        public int CompareTo(ScheduledEvent other) => Time.CompareTo(other.Time);
    }

    // Coordinates discrete time-events triggered at a point of Thread.Sleep or timeouts.
    internal static class Chronology
    {
        // Critical section is signals.
        static private readonly List<ScheduledEvent> signals;
        static private readonly List<Thread> waitings;

        static Chronology()
        {
            signals = new List<ScheduledEvent>
            {
                new ScheduledEvent(DateTime.MaxValue, null) // NO effect for the time sorting and always locates at the bottom.
            };
            waitings = new List<Thread>();
        }

        // Now
        private static DateTime now = DateTime.Now;

        public static DateTime Now
        {
            get => now;
            set => now = value;
        }

        public static bool IsThreadWaiting(Thread thread)
        {
            lock (waitings)
                return waitings.Contains(thread);
        }

        internal static bool WaitForSignal(EventWaitHandleEx signal)
        {
            lock (waitings)
            {
                // A thread must register itself as a worker.
                waitings.Add(Thread.CurrentThread);
            }
            var res = signal.WaitInfinity();
            // Memory access barrier during here is insufficient, race condition exist...

            // The thread must unregister from here, because there accoures a case which the thread is not 
            // waiting but running. Then the thread should not be counted on world time scheduling,
            lock (waitings)
                waitings.Remove(Thread.CurrentThread);

            return res;
        }

        // Blocks current thread to the timeout, like Win32::WaitForSingleObject or POSIX::sem_timedwait...
        // Returns false if timeout.
        public static bool WaitForSignal(TimeSpan timeout, EventWaitHandleEx signal)
        {
            // A zero or negative timeout is rejected; callers treat zero as a poll.
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentException();

            // Controlable wait
            // Prepare timed event...
            var inst = new ScheduledEvent(now + timeout, signal);
            lock (signals)
            {
                signals.Add(inst);
                // The list is sorted on each insert so the earliest event is always at index 0.
                signals.Sort();
            }

            WaitForSignal(signal);

            // But, when discarding a logical synchronization in timeout case, it causes unexpected hangup...
            lock (signals)
                return signals.Remove(inst);
        }

        public static bool Sleep(TimeSpan timeout)
        {
            if (timeout == TimeSpan.Zero)
            {
                Thread.Sleep(0);
                return true;
            }

            var tempEvent
                = new EventWaitHandleEx(false, EventResetMode.ManualReset);

            try
            {
                return WaitForSignal(timeout, tempEvent);
            }
            finally
            {
                tempEvent.Close();
            }
        }

        public static TimeSpan ProgressTime()
        {
            ScheduledEvent closestWaitingEvent;
            lock (signals)
            {
                closestWaitingEvent = signals[0];
                // When only the sentinel is left, the clock stays where it is and the result is
                // zero.
                if (closestWaitingEvent.Event == null)
                    return TimeSpan.Zero;

                var old = now;
                now = closestWaitingEvent.Time;

                // signals is sorted.
                // Consume all ontimed behaviors with maintaining BIGO(n*lg(n)) sorting complexity...
                while (closestWaitingEvent.Time <= now)
                {
                    signals.RemoveAt(0);
                    try
                    {
                        // A temporary event may already be closed by a Sleep that returned, so it
                        // is ignored.
                        closestWaitingEvent.Event.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }

                    // Possibly re-scheduled...
                    closestWaitingEvent = signals[0];
                }

                // The result is how far the clock moved; for example, from 10:00:00 to 10:00:05 it
                // returns 5 seconds.
                return now - old;
            }
        }
    }
}
