/*
 * Adapts an Action to IClockSupport: each ClockTick runs the action given to the constructor,
 * skipping it when null, and Allways is fixed to false.
 */
using System;
using IXTERIX.Common;
using IXTERIX.Events;

namespace IXTERIX.BroadcastServer
{
    class ProcessCheckTimer : IClockSupport
    {
        public ProcessCheckTimer(Action timer)
        {
            _timer = timer;
        }

        public bool Allways
        {
            get { return false; }
        }

        public void ClockTick(object sender, TickEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Invoke();
            }
        }

        private Action _timer;
    }
}
