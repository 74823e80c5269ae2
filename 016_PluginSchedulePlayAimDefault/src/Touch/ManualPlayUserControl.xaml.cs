/*
 * Hosts a manual play command and starts out collapsed. The host decides whether play is available
 * through the ManualCanPlay delegate. It receives execution through the ManualPlay event, which
 * gets the command's sender and arguments unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// ManualPlayUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ManualPlayUserControl : UserControl
    {
        public ManualPlayUserControl()
        {
            InitializeComponent();
            Visibility = Visibility.Collapsed;
        }


        public string _selectedEvent;

        //**********************************
        //
        //イベント
        //
        //**********************************
        private void CommandBinding_ManualCanPlayExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no ManualCanPlay assigned, CanExecute keeps its default of false, so the play
            // command stays disabled.
            if (ManualCanPlay != null)
            {
                if (ManualCanPlay())
                {
                    e.CanExecute = true;
                }
            }
        }
        private void CommandBinding_ManualPlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // With no subscribers, executing the command does nothing.
            if (ManualPlay != null)
            {
                ManualPlay(sender, e);
            }
        }

        public Func<bool> ManualCanPlay;
        internal event EventHandler ManualPlay;
    }
}
