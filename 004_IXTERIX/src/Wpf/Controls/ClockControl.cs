/*
 * Clock display driven from outside. Each IClockSupport tick passes its signal time to
 * RefreshClock, which writes it into the template's TextClock block on the UI thread, using
 * DateTimeFormat and the invariant culture. In test mode, chosen by TestOperationTimeGrid, each
 * tick first calls TestTimeManager and the block shows TestOperationTime instead. Ticks flagged as
 * minute changes are forwarded as MinuteChanged, and IsEnded stops display updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.Wpf.Controls
{
    public class ClockControl : Control, IClockSupport
    {
        private TextBlock _textClock;

        #region "クロックテスト設定用"

        /// <summary>
        /// As a plain field this starts as Visibility.Visible, the enum's zero value, so test mode
        /// is on until it is set to Hidden or Collapsed.
        /// </summary>
        public Visibility TestOperationTimeGrid;
        public DateTime? TestOperationTime;
        public Action TestTimeManager;

        #endregion "クロックテスト設定用"

        #region DependencyProperty

        /// <summary>
        /// Default format H:mm:ss, so 9:05:07 shows without a leading zero on the hour. A changed
        /// format appears only at the next refresh.
        /// </summary>
        public static readonly DependencyProperty DateTimeFormatProperty = DependencyProperty.Register("DateTimeFormat", typeof(string), typeof(ClockControl), new FrameworkPropertyMetadata("H:mm:ss", FrameworkPropertyMetadataOptions.AffectsArrange));

        #endregion DependencyProperty

        #region Constructor

        static ClockControl()
        {
            // デフォルトスタイルキーを変更
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClockControl), new FrameworkPropertyMetadata(typeof(ClockControl)));
        }

        public string DateTimeFormat
        {
            get { return Convert.ToString(GetValue(DateTimeFormatProperty)); }
            set { SetValue(DateTimeFormatProperty, value); }
        }

        public ClockControl()
        {
            this.Loaded += ClockControl_Loaded;
        }

        #endregion Constructor

        #region Events

        public event Events.TickEventHandler MinuteChanged;

        #endregion Events

        #region Functions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Null when the template has no element named TextClock; RefreshClock then changes
            // nothing.
            _textClock = (TextBlock)this.Template.FindName("TextClock", this);
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        bool IClockSupport.Allways { get { return true; } }

        public bool IsEnded { get; set; }

        private void RefreshClock(DateTime current)
        {
            // Once IsEnded is set, ticks still raise MinuteChanged but the text no longer changes.
            if (IsEnded)
            {
                return;
            }
            // Any exception from formatting, such as a bad DateTimeFormat, or from the dispatcher
            // call is caught and dropped, leaving the text unchanged.
            try
            {
                // Ticks may arrive off the UI thread, so the call is re-run synchronously through
                // the dispatcher.
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshClock(current);
                    }));
                    return;
                }
                if (_textClock != null)
                {
                    // In test mode with no TestOperationTime, the text keeps its last value.
                    if (TestOperationTimeGrid == Visibility.Visible)
                    {
                        // テストモードの場合
                        if (TestOperationTime.HasValue)
                            _textClock.Text = TestOperationTime?.ToString(this.DateTimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);// 時計のテスト
                    }
                    else
                    {
                        _textClock.Text = current.ToString(this.DateTimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);// 時計
                    }
                }
            }
            catch
            {
            }
        }

        private void ClockControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the current time as soon as the control loads, before the first tick.
            RefreshClock(DateTime.Now);
        }

        void IClockSupport.ClockTick(object sender, Events.TickEventArgs e)
        {
            // TestTimeManager runs before the refresh, so it can update TestOperationTime for this
            // tick.
            if (TestOperationTimeGrid == Visibility.Visible)
            {
                if (TestTimeManager != null)
                    TestTimeManager();
            }
            RefreshClock(e.SignalTime);
            if (e.IsMinuteChnaged)
            {
                this.MinuteChanged?.Invoke(this, e);
            }
        }

        #endregion Functions
    }
}
