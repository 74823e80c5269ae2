/*
 * Popup used as a floating menu that can close itself two ways: a timeout timer started on each
 * opening, and a short delay timer started by HideAfter after a release in the inner list. Both
 * are System.Timers timers, so their Elapsed handlers run off the UI thread and go through Hide,
 * which marshals to the dispatcher before clearing IsOpen. However the popup closes, whether by a
 * timer or by a click outside (StaysOpen is false), OnClosed stops both timers. A custom placement
 * callback puts the popup just below its target, aligned by HorizontalAlignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Timers;

namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// フローティング形式メニュー
    /// </summary>
    public class BalloonPopup : Popup
    {
        /// <summary>
        /// Auto-close timer; its interval follows Timeout.
        /// </summary>
        private System.Timers.Timer TimeoutOneshot;
        /// <summary>
        /// Delay timer for HideAfter. AutoReset stays at its default of true, so it keeps firing
        /// until OnClosed stops it.
        /// </summary>
        private System.Timers.Timer SelectOneshot;

        public BalloonPopup()
        {
            // Both timers start from the Timeout value seen at construction, normally the 5000 ms
            // default. A value set later reaches only TimeoutOneshot, through OnTimeoutChanged.
            this.TimeoutOneshot = new System.Timers.Timer(this.Timeout);
            this.TimeoutOneshot.Elapsed += this.TimeoutOneshot_Elapsed;
            this.SelectOneshot = new System.Timers.Timer(this.Timeout);
            this.SelectOneshot.Elapsed += this.SelectOneshot_Elapsed;
            // Only the timeout timer is one-shot.
            this.TimeoutOneshot.AutoReset = false;
            this.AllowsTransparency = true;
            this.StaysOpen = false;
            // Custom placement hands positioning to PopupPlacementCallback.
            this.Placement = PlacementMode.Custom;
            this.CustomPopupPlacementCallback = this.PopupPlacementCallback;
        }

        #region リスナーオブジェクト MetadataOptions FrameworkPropertyMetadata

        /// <summary>
        /// PopupPlacementCallback CustomPopupPlacement
        /// </summary>
        /// <param name="popupSize">Size</param>
        /// <param name="targetSize">Size</param>
        /// <param name="offset">Point
        /// </param>
        /// <returns>寸法等を表す Placement</returns>
        private CustomPopupPlacement[] PopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Returns one candidate position, as an offset from the target's top-left corner. Y is
            // the target's height less Margin.Top, which puts the popup just under the target.
            // Vertical names the axis WPF moves the popup along to keep more of it on screen.
            CustomPopupPlacement[] placements = new CustomPopupPlacement[1];
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    // Centred: with a target 200 wide, a popup 120 wide and Margin.Left 10, X =
                    // (200 - 120) / 2 - 10 = 30.
                    placements[0] = new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width) / 2 - this.Margin.Left, targetSize.Height - this.Margin.Top), PopupPrimaryAxis.Vertical);
                    break;

                case HorizontalAlignment.Right:
                    // Right edges lined up: with the same sizes, X = 200 - 120 - 10 + 1 = 71.
                    placements[0] = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width - this.Margin.Left + 1, targetSize.Height - this.Margin.Top), PopupPrimaryAxis.Vertical);
                    break;

                default:
                    // Left, Stretch and any other alignment: X = -Margin.Left - 1, so Margin.Left
                    // 10 gives -11.
                    placements[0] = new CustomPopupPlacement(new Point(-this.Margin.Left - 1, targetSize.Height - this.Margin.Top), PopupPrimaryAxis.Vertical);
                    break;
            }

            return placements;
        }

        private void SelectOneshot_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Hide();
        }

        #endregion リスナーオブジェクト MetadataOptions FrameworkPropertyMetadata

        private void TimeoutOneshot_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Hide();
        }

        #region プロパティ Timeout

        /// <summary>
        /// Timeout in milliseconds, default 5000. The coerce callback runs before
        /// OnTimeoutChangedCallback sees a value.
        /// </summary>
        public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register("Timeout", typeof(int), typeof(BalloonPopup), new FrameworkPropertyMetadata(5000, OnTimeoutChangedCallback, CoerceTimeoutCallback));

        static BalloonPopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BalloonPopup), new FrameworkPropertyMetadata(typeof(BalloonPopup)));
        }

        public int Timeout
        {
            get { return (int)GetValue(TimeoutProperty); }
            set { SetValue(TimeoutProperty, value); }
        }

        private static object CoerceTimeoutCallback(DependencyObject d, object baseValue)
        {
            // Negative values become 0, so the change callback only receives 0 or more; 0 means no
            // auto-close.
            int intValue = Convert.ToInt32(baseValue);
            if (intValue > 0)
                return intValue;
            else
                return 0;
        }

        private static void OnTimeoutChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BalloonPopup)d).OnTimeoutChanged(Convert.ToInt32(e.NewValue));
        }

        private void OnTimeoutChanged(int interval)
        {
            if (interval > 0)
            {
                // Setting Interval on a running timer restarts its count.
                this.TimeoutOneshot.Interval = interval;
            }
            else
            {
                // 無制限（とはいってもタイマの上限値で、実用上の時間は厳しい・・・）
                this.TimeoutOneshot.Interval = int.MaxValue;
            }
        }

        #endregion プロパティ Timeout

        #region リスナーオブジェクト MetadataOptions FrameworkPropertyMetadata

        /// <summary>
        /// The timeout countdown starts after base.OnOpened. With Timeout 0 the timer is never
        /// started, so its int.MaxValue interval is never used.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            // リストボックスの選択を解除する
            if (this.Child is BalloonListBox)
                ((BalloonListBox)this.Child).SelectedItem = null;
            base.OnOpened(e);
            // タイムアウトが設定されていたら開始する
            if (this.Timeout > 0)
                this.TimeoutOneshot.Start();
        }

        /// <summary>
        /// Stopping both timers here covers every way the popup closes, including a click outside,
        /// so a pending delay cannot fire during a later opening.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // 選択操作によるタイマーは念のため止めておこう・・・
            this.SelectOneshot.Stop();
            // タイムアウトタイマーを止める
            this.TimeoutOneshot.Stop();
            base.OnClosed(e);
        }

        /// <summary>
        /// 操作から一定の時間を置いて、Popupを閉じる
        /// </summary>
        /// <param name="millisec">ミリ秒</param>
        /// <remarks>
        /// 以下の処理から呼ばれる
        /// BalloonListBox.PreviewMouseUp
        /// BalloonListBox.PreviewTouchUp
        /// </remarks>
        public void HideAfter(int millisec)
        {
            // Each call replaces the delay, and repeated releases before it fires restart the
            // count. The timer repeats until OnClosed stops it.
            this.SelectOneshot.Interval = millisec;
            this.SelectOneshot.Start();
        }

        /// <summary>
        /// Popupを閉じる
        /// </summary>
        /// <remarks>
        /// 以下の処理から呼ばれる
        /// SelectOneshot_Elapsed
        /// TimeoutOneshot_Elapsed
        /// </remarks>
        public void Hide()
        {
            // Timer Elapsed handlers run on a thread-pool thread. Dispatcher.Invoke blocks that
            // thread while Hide re-runs on the UI thread, where CheckAccess passes and IsOpen is
            // cleared.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Hide();
                }));
            }
            else
                this.IsOpen = false;
        }

        #endregion リスナーオブジェクト MetadataOptions FrameworkPropertyMetadata
    }
}
