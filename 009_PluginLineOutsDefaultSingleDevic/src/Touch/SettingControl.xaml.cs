/*
 * Touch settings panel with a close button and a volume slider whose moves are reported through
 * VolumeChanged, throttled by a one-shot 50 ms timer. The first move is sent at once and starts
 * the timer, and moves made while it runs only update _lastVolume. When the timer elapses, the
 * latest value is sent if it differs from the last one sent, which restarts the timer. SetVolume
 * moves the slider from outside on the UI thread, and _noEvents keeps that change from being
 * reported back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Common;
using IXTERIX.Settings.Base;
using IXTERIX.Settings;
using System.Timers;
using IXTERIX.Events;

namespace Plugin.LineOuts.DefaultSingleDevice.Touch
{
    public partial class SettingControl : UserControl
    {
        #region [Dynamic Variables]
        private bool _noEvents = false;
        /// <summary>
        /// One-shot because AutoReset is false. Elapsed fires on a thread-pool thread, so
        /// VolumeChanged can be raised off the UI thread.
        /// </summary>
        private System.Timers.Timer VolumeTimer;
        /// <summary>
        /// Starts at -10 so it differs from _lastVolume's initial 0 until the first send.
        /// </summary>
        private double _sentVolume = -10d;
        private double _lastVolume = 0d;
        #endregion [Dynamic Variables]

        #region [Constructor]
        public SettingControl()
        {
            InitializeComponent();
            // Arrow-key steps of 1 match the whole numbers that SetVolume writes.
            VolumeSlider.SmallChange = 1d;
            VolumeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VolumeSlider_ValueChanged);
            HideButton.Click += new RoutedEventHandler(Close_Click);

            VolumeTimer = new System.Timers.Timer(50);
            VolumeTimer.AutoReset = false;
            VolumeTimer.Elapsed += VolumeTimer_Elapsed;
        }
        #endregion [Constructor]

        #region [Events]

        #region Closeボタン
        /// <summary>
        /// Hides rather than collapses, so the control keeps its layout space while invisible.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
        #endregion Closeボタン

        #region ボリューム
        public event EventHandler<GenericEventArgs<double>> VolumeChanged;
        /// <summary>
        /// Sends _lastVolume rather than the argument and records it as sent before opening a new
        /// timer window.
        /// </summary>
        private void SendVolume(double volume)
        {
            _sentVolume = _lastVolume;
            VolumeChanged?.Invoke(this, new GenericEventArgs<double>(_lastVolume));
            VolumeTimer.Start();
            Console.WriteLine("_sentVolume={0}", _sentVolume);
        }
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (_noEvents == true)
                {
                    return;
                }
                _lastVolume = e.NewValue;
                Console.WriteLine("_lastVolume={0}", _lastVolume);
                // While the timer runs, the value waits for VolumeTimer_Elapsed. For example,
                // moves to 10, 20 and 30 within 50 ms send 10 at once and 30 when the timer
                // elapses.
                if (!VolumeTimer.Enabled)
                {
                    SendVolume(_lastVolume);
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }
        private void VolumeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (_sentVolume != _lastVolume)
                {
                    SendVolume(_lastVolume);
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }
        #endregion ボリューム
        #endregion [Events]

        #region [Funcitons]
        internal void SetVolume(double volume)
        {
            // Dispatcher.Invoke blocks until the UI thread has run the re-entrant call.
            if (!this.Dispatcher.CheckAccess())
            {
                // UIスレッドでの実行でない場合、UIスレッドでの同一メソッドの再実行をリクエスト
                this.Dispatcher.Invoke(() =>
                {
                    SetVolume(volume);
                });
                return;
            }
            try
            {
                // Keeps VolumeSlider_ValueChanged from echoing an externally set volume back as
                // VolumeChanged; the finally block clears the flag even if setting the value
                // throws.
                _noEvents = true;
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even: 42.5
                // gives 42 and 43.5 gives 44.
                VolumeSlider.Value = Convert.ToInt32(volume);
            }
            finally
            {
                _noEvents = false;
            }
        }
        #endregion [Functions]

        private void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 表示
            // hidden, collapsed -> visible
            if (e.NewValue.Equals(true) && e.OldValue.Equals(false))
            {
                VolumeSlider.Focus();
            }
        }
    }
}
