/*
 * A self-bound WPF confirmation panel that shows AttentionMessage and reports a save, discard or
 * cancel choice. The save command has two paths. If _masterCallback is set, the panel hides
 * itself, runs that callback and clears it. Otherwise it raises ConfirmClosed with a null
 * argument, just like the Save button. Discard raises ConfirmClosed with "破棄" and drops the
 * pending callback. Cancel only hides the panel and drops the callback.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class EditConfirmUserControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private System.Action<string> MainWindowOverlayCollapsed;
        private System.Action StayScheduleEventEdit;
        /// <summary>
        /// Subscribers tell the outcome apart by the string argument: null means save, "破棄" means
        /// discard.
        /// </summary>
        internal event System.EventHandler<string> ConfirmClosed;
        /// <summary>
        /// This callback runs at most once per assignment: save clears it after running it, and
        /// discard and cancel clear it too, so a later save falls back to ConfirmClosed.
        /// </summary>
        public System.Action _masterCallback;
        /// <summary>
        /// Gates the save command; while false, CanExecute keeps its default of false.
        /// </summary>
        public bool _canSave;
        private string _message;
        public string _mode;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public EditConfirmUserControl(System.Action<string> mainWindowOverlayCollapsed, System.Action stayScheduleEventEdit)
        {
            this.InitializeComponent();
            this.MainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            this.StayScheduleEventEdit = stayScheduleEventEdit;
            // Binding to itself lets the XAML bind AttentionMessage directly.
            this.DataContext = this;
        }

        public string AttentionMessage
        {
            get { return this._message; }
            set
            {
                this._message = value;
                this.OnPropertyChanged("AttentionMessage");
            }
        }

        private void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        private void SaveClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.EventHandler<string> handler = this.ConfirmClosed;
            if (handler != null)
            {
                // sender is null when this is reached from the save command.
                handler(sender, null);
            }
        }

        private void DiscardClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.EventHandler<string> handler = this.ConfirmClosed;
            if (handler != null)
            {
                handler(sender, "破棄");
            }
            this._masterCallback = null;
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            this._masterCallback = null;
        }

        private void CommandBinding_SaveCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // CanExecute is never set to false here, so it relies on the default.
            if (this._canSave)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_SaveExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this._masterCallback != null)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                this._masterCallback();
                this._masterCallback = null;
                return;
            }

            // With no pending callback, save raises the same notice as the Save button, but with a
            // null sender.
            this.SaveClose_Click(null, null);
        }
    }
}
