/*
 * Asks the user to confirm an import. The OK command runs the import action passed in by the
 * caller, while Cancel only hides this control and runs nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// ImportConfirmUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportConfirmUserControl : UserControl
    {
        private Action _import;
        private bool _result = false;

        /// <summary>
        /// The import action is stored as given and invoked on every OK command, so it must not be
        /// null.
        /// </summary>
        public ImportConfirmUserControl(Action import)
        {
            InitializeComponent();
            _import = import;
            OKButton = OK;
            this.DataContext = this;
        }
        public IXTERIX.Wpf.Controls.ColorButton OKButton;
        public void ImportFinish(bool result)
        {
            _result = result;
        }


        private void CommandBinding_OKExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _import();
        }
        private void CommandBinding_CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
