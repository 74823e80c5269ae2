/*
 * Shows import progress and lets the user close the main window once the import has succeeded. The
 * caller reports the outcome through ImportFinish. Until it passes true, the close command stays
 * disabled. Executing the command invokes the close action supplied at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// ImportProgressUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportProgressUserControl : UserControl
    {
        private Action _MainWIndowClose;
        
        public ImportProgressUserControl(Action mainWindowClose)
        {
            InitializeComponent();
            _MainWIndowClose = mainWindowClose;
            OKButton = OKClose;
            this.DataContext = this;
        }

        public string Message { get; set; }
        public IXTERIX.Wpf.Controls.ColorButton OKButton;
        public bool _result = false;
        public void ImportFinish(bool result)
        {
            _result = result;
        }


        /// <summary>
        /// e.CanExecute starts out false, so the command is enabled only while _result is true; a
        /// later ImportFinish(false) leaves it disabled again.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if(_result)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _MainWIndowClose();
        }
    }
}
