/*
 * Shows a list of schedule names and passes the one the user picks to the host through _callback.
 * The constructor binds the XAML view source to a private observable collection and fills it from
 * _names. ChangeScheduleNameList can append more names later. A pick is made through the Save
 * command or a double-click, and both are refused while _playStatus is true. The host updates that
 * flag through PlayStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Plugin.SchedulePlay.AimDefault.Touch.DataViews;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class ScheduleSelectUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When true, Save_CanExecute and the double-click handler both refuse a selection.
        /// </summary>
        public bool _playStatus;
        /// <summary>
        /// Raised by Save_Executed; the constructor subscribes a forwarder to _callback, so with
        /// _callback null a pick reaches nobody.
        /// </summary>
        internal event EventHandler<string> ScheduleSelected;
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<ScheduleNameView> _scheduleNames = new ObservableCollection<ScheduleNameView>();
        public List<string> _names = new List<string>();
        private CollectionViewSource _collectionViewSchedule = new CollectionViewSource();
        public Action<object, string> _callback;
        public ScheduleSelectUserControl(List<string> names, string title, string label)
        {
            InitializeComponent();
            
            HideButton.Click += HideButton_Click;
            _names = names;
            this.SelectControlTitle.Text = title;
            this.LabelContent.Content = label;
            // The resource must exist under this key as a CollectionViewSource or the cast throws;
            // it must be fetched before SetScheduleNameList sets its Source.
            _collectionViewSchedule = (CollectionViewSource) this.Resources["ScheduleNameViewSource"]; ;
            _collectionViewSchedule.Source = _scheduleNames;
            SetScheduleNameList();
            ScheduleSelected += ScheduleSelectUserControl_ScheduleSelected;
        }
    
        private void ScheduleSelectUserControl_ScheduleSelected(object sender, string e)
        {
            _callback?.Invoke(sender, e);   
        }

        public void SetScheduleNameList()
        {

            // With null names the old collection, Source and selection stay as they were.
            if (this._names != null)
            {
                // A fresh collection replaces the old one, so names appended by
                // ChangeScheduleNameList are dropped and Source must be reassigned below.
                _scheduleNames = new ObservableCollection<ScheduleNameView>();
                foreach (string name in this._names)
                {
                    // Null and empty names are skipped; duplicates are kept.
                    if (!string.IsNullOrEmpty(name))
                    {
                        var item = new ScheduleNameView(name);
                        if (item != null)
                        {
                            this._scheduleNames.Add(item);
                        }
                    }
                }

                this._collectionViewSchedule.Source = this._scheduleNames;
                // Clears the selection so Save stays disabled until the user picks again.
                this.ScheduleListbox.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Appends to the current collection without clearing it; unlike SetScheduleNameList it
        /// keeps null or empty names and leaves _names unchanged.
        /// </summary>
        public void ChangeScheduleNameList(List<string> names)
        {
            if (names != null)
            {
                foreach (string name in names)
                {
                    var item = new ScheduleNameView(name);
                    if (item != null)
                    {
                        this._scheduleNames.Add(item);
                    }
                }
            }
        }
        public void PlayStatusChanged(object sender, bool e)
        {
            this._playStatus = e;
        }
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel_Executed ignores its arguments, so nulls are passed.
            Cancel_Executed(null, null);
        }
        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Otherwise CanExecute keeps its default of false.
            if (!_playStatus && this.ScheduleListbox.SelectedItem != null)
            {
                e.CanExecute = true;
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.ScheduleListbox.SelectedItem != null)
            {
               
                // Items come only from the list methods, so each is a ScheduleNameView.
                var scheduleName = ((ScheduleNameView)this.ScheduleListbox.SelectedItem).ScheduleName;
                this.ScheduleSelected?.Invoke(sender, scheduleName);              
                
            }
            // The control hides even when nothing was selected.
            this.Visibility = Visibility.Hidden;
        }

        private void ScheduleListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!_playStatus && this.ScheduleListbox.SelectedItem != null)
            {
                // Calls Save directly with a null sender, so the callback receives null as sender.
                Save_Executed(null, null);
            }
        }

        private void ScheduleListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

    }
}
