/*
 * Confirmation overlay that asks whether to save, discard or keep editing a schedule event. The
 * host passes two callbacks at construction: save and discard both call the overlay-collapse
 * callback, with null for save and "破棄" for discard, while cancel calls the stay-editing callback.
 * The control is its own DataContext, so AttentionMessage reaches the view through change
 * notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// EditConfirmUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditConfirmUserControl : UserControl, INotifyPropertyChanged
    {
        Action<string> MainWindowOverlayCollapsed;
        Action StayScheduleEventEdit;

        /// <summary>
        /// Public so the owner can toggle it; while false the Save command stays disabled.
        /// </summary>
        public bool _canSave=false;


        public event PropertyChangedEventHandler PropertyChanged;

        public EditConfirmUserControl(Action<string> mainWindowOverlayCollapsed, Action stayScheduleEventEdit)
        {

            InitializeComponent();
            MainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            StayScheduleEventEdit = stayScheduleEventEdit;
            this.DataContext = this;
        }


        private string _message;
        public string AttentionMessage
        {
            get => _message;
            set { _message = value; OnPropertyChanged(); }
        }


        private void OnPropertyChanged([CallerMemberName]string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SaveClose_Click(object sender, RoutedEventArgs e)
        {
            // Null tells the callback this is a save rather than a discard.
            MainWindowOverlayCollapsed(null);
        }

        private void DiscardClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindowOverlayCollapsed("破棄");
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            StayScheduleEventEdit();
        }

        private void CommandBinding_SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts false, so leaving it unset disables Save.
            if (_canSave)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing nulls works because SaveClose_Click ignores both arguments.
            this.SaveClose_Click(null, null);
        }
    }
}
