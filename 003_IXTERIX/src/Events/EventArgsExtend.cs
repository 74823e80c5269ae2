/*
 * Event argument classes carry data from publishers to handlers: a clock tick with its time and a
 * minute-change flag, a report message, a progress percentage with a message, a batch of log
 * entries, and a UI lock or unlock request. Each class holds only what its constructor is given
 * and does no checking.
 */
using System;

namespace IXTERIX.Events
{
    public class TickEventArgs : EventArgs
    {
        public readonly DateTime SignalTime;
        private bool _isMinuteChanged;
        public TickEventArgs(DateTime signalTime, bool isMinuteChanged)
        {
            SignalTime = signalTime;
            this._isMinuteChanged = isMinuteChanged;
        }
        /// <summary>
        /// Returns the flag passed at construction. ClockSource sets it when the hour-and-minute
        /// value differs from the previous tick, and since its last value starts at -1, the first
        /// tick always has it true.
        /// </summary>
        public bool IsMinuteChnaged
        {
            get
            {
                return _isMinuteChanged;
            }
        }
    }
    public class ReportEventArgs : EventArgs
    {
        public string Message;
        public ReportEventArgs(string Message)
        {
            this.Message = Message;
        }
    }
    public class ProgressEventArgs : EventArgs
    {
        public int ProgressPercentage;
        public string Message;
        public ProgressEventArgs(int ProgressPercentage, string Message)
        {
            this.ProgressPercentage = ProgressPercentage;
            this.Message = Message;
        }
    }
    public class LogEventArgs : EventArgs
    {
        private IXTERIX.Logs.LogInfo[] _logs;
        public IXTERIX.Logs.LogInfo[] Logs { get { return _logs; } }
        public LogEventArgs(IXTERIX.Logs.LogInfo[] logs)
        {
            _logs = logs;
        }
    }

    public class UILockUnlockEventArgs : EventArgs
    {
        public bool Lock;
        public UILockUnlockEventArgs(bool @lock)
        {
            this.Lock = @lock;
        }
    }

}
