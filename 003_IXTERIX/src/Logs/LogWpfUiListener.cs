/*
 * Writes batches of log entries into one or two WPF text boxes and can colour an indicator control
 * by the most severe level seen. Report first raises WriteCustomLog so a handler can write its own
 * text into the supplied builders. If the handler sets Processed, only the indicator is evaluated;
 * otherwise Report formats each entry itself, sending ordinary entries to the log builder and
 * exception entries to the error builder. Text boxes and the indicator are updated on their
 * dispatcher threads, and the indicator only rises in severity until ClearIndicator resets it.
 */
using System;
using System.Text;
using System.Windows.Controls;
using IXTERIX.Events;
using System.Windows.Media;

namespace IXTERIX.Logs
{
    public class LogWpfUiListener : IListener
    {
        /// <summary>
        /// The values double as indexes into _indicatorBrushs and are ordered by severity, which
        /// the &lt; and &gt;= comparisons in Report and SetIndicator rely on.
        /// </summary>
        public enum IndicatorBlushIndex
        {
            None,
            Warning,
            Error,
            Critical,
        }
        private enum OutputMode : byte
        {
            Single,
            Dual,
        }
        public delegate void WriteCustomLogEventHandler(object sender, LogUiListenerEventArgs e);
        public event WriteCustomLogEventHandler WriteCustomLog;
        private TextBox _textBox1;
        private TextBox _textBox2;
        private System.Windows.Controls.Control _indicator;
        private OutputMode _mode;
        private bool _useIndicator;
        private IndicatorBlushIndex _indicatorBrushIndex;
        /// <summary>
        /// There is one brush per indicator level, indexed by IndicatorBlushIndex: transparent,
        /// yellow, orange, red. IndicatorBrushs returns this same array, so callers can replace its
        /// elements.
        /// </summary>
        private Brush[] _indicatorBrushs = {
            new SolidColorBrush(Colors.Transparent),
            new SolidColorBrush(Colors.Yellow),
            new SolidColorBrush(Colors.Orange),
            new SolidColorBrush(Colors.Red),
        };
        /// <summary>
        /// TextBoxAppend trims the oldest lines once a box holds more than this many characters.
        /// </summary>
        private int _maxLength = 1000000;
        public LogWpfUiListener(TextBox textBoxforAll)
        {
            _textBox1 = textBoxforAll;
            _mode = OutputMode.Single;
        }
        public LogWpfUiListener(TextBox textBoxforAll, System.Windows.Controls.Control indecator)
        {
            _textBox1 = textBoxforAll;
            _mode = OutputMode.Single;
            _indicator = indecator;
            _useIndicator = true;
        }
        public LogWpfUiListener(TextBox textBoxforLog, TextBox textBoxforException)
        {
            _textBox1 = textBoxforLog;
            _textBox2 = textBoxforException;
            _mode = OutputMode.Dual;
        }
        public LogWpfUiListener(TextBox textBoxforLog, TextBox textBoxforException, System.Windows.Controls.Control indecator)
        {
            _textBox1 = textBoxforLog;
            _textBox2 = textBoxforException;
            _mode = OutputMode.Dual;
            _indicator = indecator;
            _useIndicator = true;
        }
        public Brush[] IndicatorBrushs { get { return _indicatorBrushs; } }
        public IndicatorBlushIndex LastIndicatorColorIndex { get { return _indicatorBrushIndex; } }
        /// <summary>
        /// Labels are looked up by casting a LogLevel to int, so each level's numeric value picks
        /// its label here; a value outside 0 to 6 would throw IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] LEVEL_STRINGS = { "UNKNOWN", "CRITICAL", "ERROR", "WARNING", "INFO", "INFO", "DEBUG" };
        public void Report(Object sender, LogEventArgs eSrc)
        {
            StringBuilder wLog = new StringBuilder();
            StringBuilder wException = new StringBuilder();
            LogUiListenerEventArgs e = null;
            // In Single mode both builders are the same object, so exception lines also end up in
            // _textBox1. In Dual mode they go to _textBox2.
            if (_mode == OutputMode.Single)
            {
                e = new LogUiListenerEventArgs(wLog, wLog, eSrc.Logs);
            }
            else
            {
                e = new LogUiListenerEventArgs(wLog, wException, eSrc.Logs);
            }
            // Handlers run synchronously on the caller's thread and may append to e.SbLog and
            // e.SbError. Whatever they write is flushed to the text boxes at the end, whether or
            // not they set Processed.
            WriteCustomLog?.Invoke(this, e);
            if (e.Processed)
            {
                //評価だけ行う。
                if (_useIndicator)
                {
                    // Starting from the current level means a batch can raise the indicator but
                    // never lower it.
                    IndicatorBlushIndex wi = _indicatorBrushIndex;
                    foreach (var item in eSrc.Logs)
                    {
                        // Exception entries are graded by their exception's level and other
                        // entries by their own level. Levels other than Warning, Error and
                        // Critical leave wi unchanged.
                        switch (item.IsException ? item.Ex.Level : item.Level)
                        {
                            case LogLevel.Warning:
                                if (wi < IndicatorBlushIndex.Warning)
                                {
                                    wi = IndicatorBlushIndex.Warning;
                                }
                                break;
                            case LogLevel.Error:
                                if (wi < IndicatorBlushIndex.Error)
                                {
                                    wi = IndicatorBlushIndex.Error;
                                }
                                break;
                            case LogLevel.Critical:
                                if (wi < IndicatorBlushIndex.Critical)
                                {
                                    wi = IndicatorBlushIndex.Critical;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // If nothing in this or earlier batches reached Warning, wi is still None and
                    // the indicator is left untouched.
                    if (wi > IndicatorBlushIndex.None)
                    {
                        SetIndicator(wi);
                    }
                }
            }
            else
            {
                //独自出力を行う。
                IndicatorBlushIndex wi = _indicatorBrushIndex;
                foreach (var item in eSrc.Logs)
                {
                    LogLevel wlevel = LogLevel.Information;
                    if (item.IsException)
                    {
                        // Each exception line is tab-separated: the time as MM/dd HH:mm:ss.fff,
                        // the level label, the message, the method name and the exception's full
                        // ToString, ending with a line break.
                        e.SbError.AppendFormat("{0:MM/dd HH:mm:ss.fff}\t", item.Date);
                        e.SbError.AppendFormat("{0}\t", LEVEL_STRINGS[(int)item.Ex.Level]);
                        e.SbError.AppendFormat("{0}\t", item.Ex.Message);
                        e.SbError.AppendFormat("{0}\t", item.Ex.MethodName);
                        e.SbError.AppendFormat("{0}\t", item.Ex.ToString());
                        e.SbError.AppendLine();
                        wlevel = item.Ex.Level;
                    }
                    else
                    {
                        wLog.AppendFormat("{0:MM/dd HH:mm:ss.fff}\t", item.Date);
                        wLog.AppendFormat("{0}\t", LEVEL_STRINGS[(int)item.Level]);
                        wLog.AppendFormat("{0}\t", item.Message);
                        // Any extra data follows the message as key=value pairs, each followed by
                        // a tab.
                        if (item.Data != null)
                        {
                            foreach (var key in item.Data.Keys)
                            {
                                wLog.AppendFormat("{0}={1}\t", key, item.Data[key]);
                            }
                        }
                        wLog.AppendLine();
                        wlevel = item.Level;
                    }
                    if (_useIndicator)
                    {
                        switch (wlevel)
                        {
                            case LogLevel.Warning:
                                if (wi < IndicatorBlushIndex.Warning)
                                {
                                    wi = IndicatorBlushIndex.Warning;
                                }
                                break;
                            case LogLevel.Error:
                                if (wi < IndicatorBlushIndex.Error)
                                {
                                    wi = IndicatorBlushIndex.Error;
                                }
                                break;
                            case LogLevel.Critical:
                                if (wi < IndicatorBlushIndex.Critical)
                                {
                                    wi = IndicatorBlushIndex.Critical;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                if (_useIndicator)
                {
                    if (wi > IndicatorBlushIndex.None)
                    {
                        SetIndicator(wi);
                    }
                }
            }
            // An empty builder is skipped, so a batch with no lines of that kind makes no UI call.
            // In Single mode wException is never given to anything, so it stays empty.
            if (wLog.Length > 0)
            {
                TextBoxAppend(_textBox1, wLog.ToString());
            }
            if (wException.Length > 0)
            {
                TextBoxAppend(_textBox2, wException.ToString());
            }
        }

        /// <summary>
        /// Appends on the text box's own UI thread, re-invoking itself synchronously through its
        /// Dispatcher when called from another thread. A null box or null text is ignored, which
        /// covers _textBox2 in Single mode.
        /// </summary>
        private void TextBoxAppend(TextBox target, string text)
        {
            if (target == null || text == null)
            {
                return;
            }
            if (!target.CheckAccess())
            {
                target.Dispatcher.Invoke(new TextBoxAppendDelegate(TextBoxAppend), target, text);
            }
            else
            {
                TextBox tb = target;
                // Once the content exceeds _maxLength, everything up to a line break is cut from
                // the top. The search starts text.Length + _maxLength/10 characters in. With the
                // default 1,000,000 and a 50-character text, it deletes through the first CRLF at
                // or after index 100,050.
                if (tb.Text.Length > _maxLength)
                {
                    tb.SelectionStart = 0;
                    int pos = tb.Text.IndexOf("\r\n", text.Length + _maxLength / 10);
                    if (pos < 0)
                    {
                        pos = _maxLength - 2;
                    }
                    tb.SelectionLength = tb.Text.IndexOf("\r\n", pos) + 2;
                    tb.SelectedText = "";
                }
                // A non-empty selection is saved and put back around AppendText, and auto-scroll
                // is skipped, so the user's selection and position stay where they were.
                if (tb.SelectionLength > 0)
                {
                    // キー入力中はAppendTextできない。
                    // 選択を避けてAppendTextを行う
                    int s = tb.SelectionStart;
                    int l = tb.SelectionLength;
                    tb.AppendText(text);
                    tb.SelectionStart = s;
                    tb.SelectionLength = l;
                    return;
                }
                tb.AppendText(text);
                // The view scrolls to the end only if it was within 10 units of the bottom, so a
                // user who scrolled up to read is not pulled down.
                if ((tb.ExtentHeight - tb.ActualHeight - tb.VerticalOffset) < 10)
                {
                    tb.ScrollToEnd();
                }
            }
        }
        private delegate void TextBoxAppendDelegate(TextBox target, string text);

        /// <summary>
        /// Raises the indicator to level i on the application's UI thread. A lower level than the
        /// current one is ignored. The call does nothing when there is no indicator, no running
        /// Application, or the indicator is not yet loaded, and any exception is swallowed.
        /// </summary>
        public void SetIndicator(IndicatorBlushIndex i)
        {
            if (_indicator == null || System.Windows.Application.Current == null)
            {
                return;
            }
            try
            {
                if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new SetIndicatorDelegate(SetIndicator), i);
                }
                else
                {
                    if (!_indicator.IsLoaded)
                    {
                        return;
                    }
                    if (i >= _indicatorBrushIndex)
                    {
                        _indicatorBrushIndex = i;
                        _indicator.Background = _indicatorBrushs[(int)_indicatorBrushIndex];
                    }
                }
            }
            catch
            {
                //読込完了前
            }
        }
        /// <summary>
        /// Resets the level to None and the brush to transparent. Unlike SetIndicator it does not
        /// marshal to the UI thread, so setting Background from another thread throws.
        /// </summary>
        public void ClearIndicator()
        {
            if (_indicator == null || !_indicator.IsLoaded)
            {
                return;
            }
            _indicatorBrushIndex = IndicatorBlushIndex.None;
            _indicator.Background = _indicatorBrushs[(int)_indicatorBrushIndex];
        }
        private delegate void SetIndicatorDelegate(IndicatorBlushIndex i);
        /// <summary>
        /// Does nothing, because Report writes every batch straight away and keeps no buffer.
        /// </summary>
        public void FlushRequest(object sender, EventArgs e)
        {
        }
    }

    // ログインベント用のEventArgsクラス
    public class LogUiListenerEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers of WriteCustomLog receive the two builders that Report flushes after they
        /// return, the raw entries, and Processed.
        /// </summary>
        public LogUiListenerEventArgs(StringBuilder sbLog, StringBuilder sbError , LogInfo[] logItems)
        {
            SbLog = sbLog;
            SbError = sbError;
            LogItems = logItems;
        }

        public StringBuilder SbLog;
        public StringBuilder SbError;
        public LogInfo[] LogItems;
        /// <summary>
        /// Stays false unless a handler sets it. When true, Report skips its own formatting and
        /// only updates the indicator.
        /// </summary>
        public bool Processed;
    }
}
