/*
 * Shows the stop-behaviour choices from Settings and a fade-out checkbox, and reports the user's
 * changes through StopBehaviorChanged and FadeOutChanged. The server's values are applied through
 * SetStopBehavior and SetEnableFadeOut, which re-run on the UI thread when called from elsewhere.
 * While a stop behaviour is being applied, _noEvents suppresses the event so that the value is not
 * echoed back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Events;
using Plugin.PlayManager.Default.Touch.DataViews;

namespace Plugin.PlayManager.Default.Touch
{
    /// <summary>
    /// 放送停止設定: 停止動作とフェードアウト
    /// </summary>
    public partial class SettingControl : UserControl
    {
        public event EventHandler<GenericEventArgs<int>> StopBehaviorChanged;
        public event EventHandler<GenericEventArgs<bool>> FadeOutChanged;

        private bool _noEvents = false;

        public SettingControl()
        {
            InitializeComponent();
            StopBehaviorList.ItemsSource = Settings.StopBehaviors.Value.Select(kv => new ControlItemView(kv.Key, kv.Value)).ToList();
        }

        private void StopBehaviorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = StopBehaviorList.SelectedItem as ControlItemView;
            if (!_noEvents && item != null)
            {
                // int.Parse throws a FormatException if a configured key is not an integer.
                StopBehaviorChanged?.Invoke(this, new GenericEventArgs<int>(int.Parse(item.Key)));
            }
        }

        private void FadeOutCheck_Click(object sender, RoutedEventArgs e)
        {
            FadeOutChanged?.Invoke(this, new GenericEventArgs<bool>(FadeOutCheck.IsChecked == true));
        }

        /// <summary>
        /// サーバーの値を表示する(StopBehaviorChangedは送り返さない)
        /// </summary>
        internal void SetStopBehavior(int stopBehavior)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => SetStopBehavior(stopBehavior));
                return;
            }
            try
            {
                // The try/finally resets the flag even if setting the selection throws.
                _noEvents = true;
                // A value with no matching key clears the selection, and a null item raises no
                // event.
                StopBehaviorList.SelectedItem = StopBehaviorList.Items.OfType<ControlItemView>().FirstOrDefault(item => item.Key == stopBehavior.ToString());
            }
            finally
            {
                _noEvents = false;
            }
        }

        internal void SetEnableFadeOut(bool enable)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => SetEnableFadeOut(enable));
                return;
            }
            // Setting IsChecked from code does not raise Click, so this needs no suppression flag.
            FadeOutCheck.IsChecked = enable;
        }
    }
}
