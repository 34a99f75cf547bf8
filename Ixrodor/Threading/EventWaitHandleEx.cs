/*
 * Routes waits on this handle through Chronology, so waiting threads are counted by the simulated
 * clock and finite timeouts end at simulated time, not after real milliseconds.
 */
using System;
using System.Threading;

namespace Ixrodor.Threading
{
    public class EventWaitHandleEx : EventWaitHandle
    {
        public EventWaitHandleEx(bool initialState, EventResetMode mode) : base(initialState, mode)
        {
        }

        /// <summary>
        /// Calls the base wait directly, bypassing the override below, so Chronology.WaitForSignal
        /// can block on this handle without recursing back into itself.
        /// </summary>
        internal bool WaitInfinity() => base.WaitOne(-1, false);

        public override bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            Chronos.RegisterSelfThread();

            if (millisecondsTimeout < 0)
            {   // Synchronize for Chronologies are requiring at the time of an infinite waiting;
                // otherwise the initial state of object is not respected.
                return Chronology.WaitForSignal(this);
            }
            // A zero timeout only polls the handle, because Chronology rejects a zero timeout with
            // ArgumentException.
            if (millisecondsTimeout == 0)
                return base.WaitOne(0, exitContext);

            return Chronology.WaitForSignal(TimeSpan.FromMilliseconds(millisecondsTimeout), this);
        }

        public override bool WaitOne(int millisecondsTimeout) => WaitOne(millisecondsTimeout, false);

        /// <summary>
        /// Truncates to whole milliseconds, so 0.5 ms becomes 0 and polls instead of waiting.
        /// </summary>
        public override bool WaitOne(TimeSpan timeout, bool exitContext) => WaitOne((int)timeout.TotalMilliseconds, exitContext);

        public override bool WaitOne(TimeSpan timeout) => WaitOne((int)timeout.TotalMilliseconds);

        public override bool WaitOne() => WaitOne(-1, false);
    }
}
