/*
 * Drives registered IClockSupport objects from a 100 ms System.Timers.Timer that starts in the
 * constructor and raises Elapsed on thread-pool threads. Each signal time is shifted by the
 * calibration offset. A tick goes out only when the second or the hour-minute differs from the
 * last one, so targets get about one tick per second. Start and Stop never touch the timer; they
 * only decide whether targets not marked Allways are called.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using IXTERIX.Events;

namespace IXTERIX.Timers
{
    /// <summary>
    /// クロック発信機
    /// </summary>
    public class ClockSource
    {
        /// <summary>
        /// This tick offset is added to every timer signal time. Calibration sets it to the given
        /// time minus DateTime.Now, so a reference time 5 s ahead gives +50,000,000.
        /// </summary>
        private long _ticksDiff;
        private bool _onService;
        private List<IClockSupport> _targets; // クロック更新対象
        private Timer _timerClock;
        /// <summary>
        /// Starting at -1 makes the first check always see a change and report the minute as
        /// changed.
        /// </summary>
        private int _lastSec = -1;
        private int _lastTime = -1;

        public ClockSource()
        {
            _targets = new List<IClockSupport>();
            _timerClock = new Timer()
            {
                AutoReset = true,
                Interval = 100,
            };
            _timerClock.Elapsed += TimerClock_Elapsed;
            _timerClock.Start();
        }
        public bool OnService
        {
            get
            {
                return _onService;
            }
        }
        
        public void Register(IClockSupport obj)
        {
            lock (_targets)
            {
                if (!_targets.Contains(obj))
                {
                    _targets.Add(obj);
                }
            }
        }

        public void UnRegister(IClockSupport obj)
        {
            lock (_targets)
            {
                if (_targets.Contains(obj))
                {
                    _targets.Remove(obj);
                }
            }
        }

        public void Start()
        {
            _onService = true;
        }

        public void Stop()
        {
            _onService = false;
        }

        public void Calibration(DateTime current)
        {
            Calibration(current.Ticks);
        }

        public void Calibration(long ticks)
        {
            _ticksDiff = ticks - DateTime.Now.Ticks;
        }

        private void TimerClock_Elapsed(object sender, ElapsedEventArgs e)
        {
            ClockProc(e.SignalTime.AddTicks(_ticksDiff));
        }

        private void ClockProc(DateTime current)
        {
            // Hour and minute are packed into one number, so 14:05 becomes 1405, and a change in
            // either counts as a new minute.
            int nowtime = current.Hour * 100 + current.Minute;
            if (_lastSec != current.Second || _lastTime != nowtime)
            {
                TickEventArgs s = new TickEventArgs(current, _lastTime != nowtime);
                _lastSec = current.Second;
                _lastTime = current.Hour * 100 + current.Minute;
                OnTick(s);
            }
        }
        private void OnTick(TickEventArgs e)
        {
            // An exception thrown by any target is swallowed and ends this tick, so targets later
            // in the list miss it.
            try
            {
                foreach (IClockSupport wtarget in _targets)
                {
                    if (wtarget != null)
                    {
                        if (wtarget.Allways || _onService)
                        {
                            wtarget.ClockTick(this, e);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
