/*
 * Adapts a plain Action to the IClockSupport interface, so any method can be driven by clock
 * ticks. Each ClockTick ignores the sender and tick arguments and calls the stored action when it
 * is not null.
 */
using System;
using System.Timers;
using IXTERIX.Events;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.TouchUi
{
    internal class ProcessCheckTimer : IClockSupport
    {
        private Action _timer;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="timer">クロック委譲メソッド</param>
        public ProcessCheckTimer(Action timer)
        {
            _timer = timer;
        }

        public bool Allways
        {
            // Always false for this adapter.
            get { return false; }
        }

        public void ClockTick(object sender, TickEventArgs e)
        {
            if (_timer != null)
            {
                _timer();
            }
        }
    }
}
