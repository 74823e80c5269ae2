/*
 * A touch panel that asks whether a pending remote command should run as "Manual" or as
 * "Schedule". The owner must call Attach and SetCommand before either button is pressed, because
 * both handlers use the stored agent and command. Each button hides the panel, runs the
 * window-activation callback, queues the RemoteExec call on the dispatcher so it runs after the
 * click handler returns, and then clears MainWindow._manualConfirm.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using IXTERIX.Broadcasting;

namespace IXTERIX.TouchUi.Control
{
    /// <summary>
    /// ManualConfirmControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ManualConfirmControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only by Attach, and must be set before either button is clicked.
        /// </summary>
        IRemotePlayAgent _iRemote;
        int _command;
        Action _activeTouchUiWindow;

        public ManualConfirmControl(Action activeTouchUiWindow)
        {
            InitializeComponent();
            _activeTouchUiWindow = activeTouchUiWindow;
            ButtonManualYes.Click += ButtonManualYes_Click;
            ButtonManualNo.Click += ButtonManualNo_Click;
        }

        private void ButtonManualYes_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            _activeTouchUiWindow.Invoke();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // "Manual" is the only thing that differs from the No handler's call.
                _iRemote.RemoteExec(_command, 0, "Manual", null);
            }));
            MainWindow._manualConfirm = false;
        }

        private void ButtonManualNo_Click(object sender, RoutedEventArgs e)
        {
            // Declining hides this panel and sends "Schedule" for the same command.
            this.Visibility = Visibility.Hidden;
            _activeTouchUiWindow.Invoke();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _iRemote.RemoteExec(_command, 0, "Schedule", null);
            }));
            MainWindow._manualConfirm = false;
        }

        public void Attach(IRemotePlayAgent iRemote)
        {
            _iRemote = iRemote;
        }

        public void SetCommand(int command)
        {
            _command = command;
        }
    }
}
