/*
 * Buffers log records in a locked queue and hands them to listeners in batches, either when the
 * flush timer elapses or when a flush is requested. The writer methods filter by the configured
 * output level, stamp each record with the current time and enqueue it. Only WriteException
 * flushes at once. Flush takes a snapshot of the queue, raises Reoprt with that batch, and raises
 * FlushRequest only when forced. Start and Stop control the timer, and Dispose stops it and forces
 * a final flush.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Timers;
using IXTERIX.Timers;
using IXTERIX.Exceptions;
using IXTERIX.Events;

namespace IXTERIX.Logs
{
    public class LogDispatcher : IDisposable
    {

        public event ReoprtEventHandler Reoprt;

        public event FlushRequestEventHandler FlushRequest;



        /// <summary>
        /// The setter moves the Elapsed handler from the old timer to the new one, so only the
        /// current timer triggers flushes.
        /// </summary>
        private ResumeTimer withEventsField_FlushTimer;
        public ResumeTimer FlushTimer
        {
            get { return withEventsField_FlushTimer; }
            set
            {
                if (withEventsField_FlushTimer != null)
                {
                    withEventsField_FlushTimer.Elapsed -= FlushTimer_Elapsed;
                }
                withEventsField_FlushTimer = value;
                if (withEventsField_FlushTimer != null)
                {
                    withEventsField_FlushTimer.Elapsed += FlushTimer_Elapsed;
                }
            }
        }

        public delegate void ReoprtEventHandler(object sender, LogEventArgs e);

        public delegate void FlushRequestEventHandler(object sender, EventArgs e);

        private Queue<LogInfo> _q = new Queue<LogInfo>();

        /// <summary>
        /// A record is dropped when its level compares greater than this value.
        /// </summary>
        LogLevel _logOutputLevel = LogLevel.Information;

        string [] _emptyArgs = new string[0];

        Dictionary<string, string> _emptyData = new Dictionary<string, string>();

        public LogDispatcher()
        {
            FlushTimer = new ResumeTimer();
            FlushTimer.Interval = 250;
        }


        /**
         * フラッシュ間隔を参照/設定する
         **/
        public double FlushInterval
        {
            get { return FlushTimer.Interval; }
            // Zero or negative values are ignored and the previous interval is kept.
            set { if (value > 0) FlushTimer.Interval = value; }
        }

        public LogLevel LogOutputLevel
        {
            get { return _logOutputLevel; }
            set { _logOutputLevel = value; }
        }

        public void AddListner(IListener listenter)
        {
            try
            {
                // If the listener is null, taking its method throws and the exception is
                // swallowed, so nothing is subscribed. Adding the same listener twice makes it
                // receive each batch twice.
                Reoprt += listenter.Report;
                FlushRequest += listenter.FlushRequest;
            }
            catch { }
        }


        public void RemoveListener(IListener listenter)
        {
            try
            {
                Reoprt -= listenter.Report;
                FlushRequest -= listenter.FlushRequest;
            }
            catch { }
        }

        public void Stop()
        {
            FlushTimer.Stop();

        }

        public void Start()
        {
            FlushTimer.Start();
        }

        public void WriteEntry(string methodName, string msg)
        {
            // The record is tagged Information, but it is kept only when the output level does not
            // compare below Debug.
            if (_logOutputLevel < LogLevel.Debug)
                return;
            WriteEntry(methodName, msg, LogLevel.Information, 0,_emptyData);
        }

        public void WriteEntry(string methodName, string msg, Dictionary<string,string> data)
        {
            if (_logOutputLevel < LogLevel.Debug)
                return;
            WriteEntry(methodName, msg, LogLevel.Information, 0,data);
        }

        public void WriteEntry(string methodName, string msg, LogLevel level, Dictionary<string, string> data)
        {
            if (_logOutputLevel < level)
                return;
            WriteEntry(methodName, msg, level, 0,data);
        }

        public void WriteEntry(string methodName, string msg, LogLevel level, int id, Dictionary<string, string> data)
        {
            if (_logOutputLevel < level)
                return;
            // Null data is replaced with the shared empty dictionary, so listeners always receive
            // a dictionary.
            if (data == null)
            {
                data = _emptyData;
            }
            try
            {
                // The lock on _q keeps writers from interleaving with Flush, which may run from
                // the timer's Elapsed callback.
                lock (_q)
                {
                    _q.Enqueue(new LogInfo(DateTime.Now, level, msg, id, methodName, data, null));
                }
            }
            catch { }
        }

        public void WriteException(BaseException ex)
        {

            if (_logOutputLevel < ex.Level)
                return;
            try
            {
                lock (_q)
                {
                    
                    // ConvertData turns the exception's Data into strings. An exception in that
                    // conversion is swallowed by the catch below, and the record is lost.
                    _q.Enqueue(new LogInfo(DateTime.Now, ex.Level, ex.Message, ex.ID, ex.MethodName,
                                ConvertData(ex.Data),ex));
                }
                // A non-forced flush delivers the exception immediately without raising
                // FlushRequest.
                Flush(false);
            }
            catch { }
        }

        public void WriteData(string methodName, string msg, int id, int type, object[] args)
        {
            try
            {
                lock (_q)
                {
                    // No level filter applies here, and every call is queued.
                    _q.Enqueue(new LogInfo(DateTime.Now, msg, id, methodName, type, args));
                }
            }
            catch { }
        }

        /// <summary>
        /// Calls to these methods are removed unless the calling code defines the symbol "Debug".
        /// That symbol is case-sensitive and differs from DEBUG.
        /// </summary>
        [Conditional("Debug")]
        public void WriteDebug(string methodName, string msg)
        {
        }

        [Conditional("Debug")]
        public void WriteDebug(string methodName, string msg, Dictionary<string,string> data)
        {
            if (data == null)
            {
                data = _emptyData;
            }
            try
            {
                WriteEntry(methodName, msg, LogLevel.Debug, 0, data);
            }
            catch { }

        }


        private void FlushTimer_Elapsed(System.Object sender, ElapsedEventArgs e)
        {
            Flush(false);
        }


        public void Flush()
        {
            Flush(true);
        }


        public void Flush(bool force)
        {
            // The timer is resumed on both exits, the empty-queue return and the end, even when a
            // listener throws.
            FlushTimer.Suspend();
            try
            {
                LogInfo[] data = null;

                lock (_q)
                {
                    if (_q.Count == 0)
                    {
                        FlushTimer.Resume();
                        return;
                    }
                    // Copying and clearing inside the lock means records written after this point
                    // go to the next batch, and listeners run outside the lock.
                    data = _q.ToArray();
                    _q.Clear();
                }

                // With no subscribers, the batch has already been removed from the queue and is
                // discarded.
                if (Reoprt != null)
                {
                    Reoprt(this, new LogEventArgs(data));
                }

                // FlushRequest is raised only by Flush() and by Dispose, never by timer ticks.
                if (force && FlushRequest != null)
                {
                    FlushRequest(this, new EventArgs());
                }
               
               
            }
            catch { }
            FlushTimer.Resume();

        }




        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The timer is stopped first so no tick runs during the final forced flush.
                    // Then the timer is disposed.
                    FlushTimer.Stop();
                    Flush(true);
                    FlushTimer.Dispose();
                }
            }
            disposedValue = true;
        }

        private Dictionary<string, string> ConvertData(System.Collections.IDictionary data)
        {
            Dictionary<string, string> vData = new Dictionary<string, string>();
            if (data != null)
            {
                foreach (System.Collections.DictionaryEntry pair in data)
                {
                    // Null values become empty strings. Keys whose ToString results are equal,
                    // such as 1 and "1", make Add throw.
                    if (pair.Value == null)
                    {
                        vData.Add(pair.Key.ToString(), "");
                    }
                    else
                    {
                        vData.Add(pair.Key.ToString(), pair.Value.ToString());
                    }
                }
            }
            return vData;

        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
