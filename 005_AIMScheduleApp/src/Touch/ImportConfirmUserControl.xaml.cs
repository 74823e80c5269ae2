/*
 * Confirms an import inside the main window's overlay. The OK command invokes the import callback,
 * and the cancel command collapses the overlay with a null argument. The control is its own
 * DataContext, so XAML bindings resolve against its public members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Wpf.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ImportConfirmUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportConfirmUserControl : UserControl
    {
        /// <summary>
        /// 取り込み指示を出す
        /// </summary>
        private Action _import;

        /// <summary>
        /// オーバーレイを閉じる
        /// </summary>
        private Action<string> _MainWindowOverlayCollapsed;

        private bool _result;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public ImportConfirmUserControl(Action<string> mainWindowOverlayCollapsed, Action import)
        {
            InitializeComponent();
            _MainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            _import = import;

            // OKButton refers to the same ColorButton as the named element OK, which gives code
            // outside the control a handle on it.
            OKButton=this.OK;
            
            this.DataContext= this;
        }


        public void ImportFinish(bool result)
        {
            _result = result;
        }


        private void CommandBinding_OKExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            _import.Invoke();
        }

        private void CommandBinding_CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _MainWindowOverlayCollapsed(null);
        }

        public ColorButton OKButton;


    }
}
