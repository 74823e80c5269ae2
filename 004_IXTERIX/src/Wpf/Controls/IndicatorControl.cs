using System;
using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// 動作中ランプ
    /// </summary>
    /// <remarks>
    /// On and Off may be called from any thread; off the UI thread they are queued on the
    /// dispatcher without waiting.
    /// </remarks>
    public class IndicatorControl : Control
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(IndicatorControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        static IndicatorControl()
        {
            // デフォルトスタイルキーを変更
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IndicatorControl), new FrameworkPropertyMetadata(typeof(IndicatorControl)));
        }

        /// <summary>
        /// 点灯状態
        /// </summary>
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            private set { SetValue(IsOnProperty, value); }
        }

        public void On()
        {
            this.SetState(true);
        }

        public void Off()
        {
            this.SetState(false);
        }

        private void SetState(bool isOn)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SetState(isOn);
                }));
                return;
            }
            this.IsOn = isOn;
        }
    }
}
