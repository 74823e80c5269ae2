/*
 * A yes/no delete confirmation panel. The Yes command passes its sender and arguments to
 * _callback, if one is set, and then hides the panel. No only hides the panel, without calling the
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AMB = IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// Interaction logic for MasterEventDeleteConfirmUserControl.xaml
    /// </summary>
    public partial class MasterEventDeleteConfirmUserControl : UserControl
    {
        /// <summary>
        /// The owner assigns this before showing the panel. It is never cleared here, so a later
        /// Yes reuses it until it is replaced.
        /// </summary>
        public Action<object, RoutedEventArgs> _callback;

        public MasterEventDeleteConfirmUserControl()
        {
            InitializeComponent();
            
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {

            this.Visibility = Visibility.Hidden;

        }

        private void Yes_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (_callback != null)
            {

                this._callback(sender,e);
            }

            this.Visibility = Visibility.Hidden;

        }

        
        
    }
}
