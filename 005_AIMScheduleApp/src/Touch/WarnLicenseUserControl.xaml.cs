/*
 * A license warning panel whose close button closes the main window when that action was supplied.
 * Otherwise it hides the panel and then notifies the caller through the collapsed action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Broadcasting;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// WarnLicenseUserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WarnLicenseUserControl : UserControl
    {
        private Action _collapsed;
        private Action _mainWindowClose;

        public WarnLicenseUserControl(Action mainWindowClose, Action collapsed)
        {
            InitializeComponent();

            ButtonClose.Click += ButtonClose_Click;

            _mainWindowClose = mainWindowClose;
            _collapsed = collapsed;
        }      
          
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // A supplied close action takes precedence: the panel is not collapsed and _collapsed
            // is not called.
            if (_mainWindowClose != null)
            {
                _mainWindowClose();
                return;
            }

            Visibility = Visibility.Collapsed;

            if (_collapsed != null)
            {
                _collapsed();
            }
        }
    }
}
