/*
 * Shows a touch list of schedule names and hands the chosen name back through callbacks. Each of
 * three constructors binds the name collection to the "ScheduleNameViewSource" resource. The
 * constructors differ in what they pass in: a status check that gates the Save button, a startup
 * marker that lets a double-click confirm, or a master dictionary whose keys fill the list. With
 * the dictionary, the chosen name goes to a master-edit callback instead of the confirm callback.
 * Save and Cancel both collapse the control before calling their callbacks, so
 * CancelScheduleSelect must run before Cancel can be used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AIM.ScheduleApp.DataViews;
using Plugin.SchedulePlay.AimDefault.Touch.DataViews;
using IXTERIX.Scheduling;
using System.Linq;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ScheduleSelectUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduleSelectUserControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Every constructor replaces this instance with the XAML resource, so the list binds to
        /// that resource's view.
        /// </summary>
        CollectionViewSource _collectionViewSchedule = new CollectionViewSource();
        ObservableCollection<ScheduleInfoView> _schedules;
        ObservableCollection<ScheduleNameView> _scheduleNames = new ObservableCollection<ScheduleNameView>();
        public string _NowOperationScheduleName;
        /// <summary>
        /// Called with a marker string, an edit control and the chosen name; Save_Executed always
        /// passes null for the first two.
        /// </summary>
        Action<string, ScheduleMasterDataEditUserControl, string> _confirmSelectSchedule;
        Action<string> _callbackMasterEdit;
        Action<bool, Action<object, ExecutedRoutedEventArgs>> _controlGridVisible;
        Action<object> _collapsedScheduleCancelUserControlGrid;
        Action _stayScheduleEventEdit;
        private string _selectControlTitle;
        private string _labelContent;
        private string _selectButtonContent;
        /// <summary>
        /// When set, Save is enabled only while this returns false.
        /// </summary>
        private Func<bool> _check;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Keys become list entries; set only by the dictionary constructor.
        /// </summary>
        private Dictionary<string, ObservableCollection<ScheduleInfoView>> _master;

        /// <summary>
        /// 戻るボタンAction
        /// </summary>
        private Action _action;

        public ScheduleSelectUserControl(string nowOperationScheduleName, Action<string, ScheduleMasterDataEditUserControl, string> confirmSelectSchedule, ObservableCollection<ScheduleInfoView> schedules, Func<bool> statusCheck)
        {
            InitializeComponent();

            _NowOperationScheduleName = nowOperationScheduleName;
            _schedules = schedules;

            // The resource must be defined in the XAML, or the cast throws; names added later
            // appear through this source.
            _collectionViewSchedule = (CollectionViewSource)this.Resources["ScheduleNameViewSource"];
            _collectionViewSchedule.Source = _scheduleNames;

            _confirmSelectSchedule = confirmSelectSchedule;
            _check = statusCheck;
            this.DataContext = this;
        }

        public string _startUp = null;

        public ScheduleSelectUserControl(Action<string, ScheduleMasterDataEditUserControl, string> confirmSelectSchedule , string  startUp)
        {
            InitializeComponent();
            _confirmSelectSchedule = confirmSelectSchedule;
            _startUp = startUp; 

            _collectionViewSchedule = (CollectionViewSource)this.Resources["ScheduleNameViewSource"];
            _collectionViewSchedule.Source = _scheduleNames;

            this.DataContext = this;
        }

        public ScheduleSelectUserControl(Action<string, ScheduleMasterDataEditUserControl, string> confirmSelectSchedule, Dictionary<string, ObservableCollection<ScheduleInfoView>> master, Action <string> callbakMain)
        {
            InitializeComponent();

            _confirmSelectSchedule = confirmSelectSchedule;

            _collectionViewSchedule = (CollectionViewSource)this.Resources["ScheduleNameViewSource"];
            _collectionViewSchedule.Source = _scheduleNames;

            _master = master;
            _callbackMasterEdit = callbakMain;

            if (_master != null)
            {
                // Entries follow the dictionary's enumeration order, one per key.
                SetScheduleNameList(_master.Select(n => n.Key).ToList());
            }

            this.DataContext = this;
        }

        public string SelectControlTitle
        {
            get
            {
                return _selectControlTitle;
            }

            set
            {
                _selectControlTitle = value;
                OnPropertyChanged("SelectControlTitle");
            }
        }
        public string LabelContent
        {
            get
            {
                return _labelContent;
            }
            set
            {
                _labelContent = value;
                OnPropertyChanged("LabelContent");
            }
        }

        public string SelectButtonContent

        {
            get
            {
                return _selectButtonContent;
            }
            set
            {
                _selectButtonContent = value;
                OnPropertyChanged("SelectButtonContent");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the property name so bindings to the three display texts
        /// update.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Only stores the three grid callbacks; nothing in this class invokes them.
        /// </summary>
        public void GridChange(Action<bool, Action<object, ExecutedRoutedEventArgs>> controlGridVisible, Action<object> collapsedScheduleCancelUserControlGrid, Action stayScheduleEventEdit)
        {

            _controlGridVisible = controlGridVisible;
            _collapsedScheduleCancelUserControlGrid = collapsedScheduleCancelUserControlGrid;
            _stayScheduleEventEdit = stayScheduleEventEdit;
        }

        /// <summary>
        /// スケジュール名のリスト追加用メソッド
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        public void SetScheduleNameList(string scheduleName)
        {

            // A null name is ignored; otherwise one entry is appended and the ListBox items are
            // refreshed at once.
            if (scheduleName != null)
            {
                ScheduleNameView scheduleNameView = new ScheduleNameView(scheduleName);

                if (scheduleNameView != null)
                {
                    _scheduleNames.Add(scheduleNameView);
                    ScheduleListbox.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// スケジュール名のリスト追加用メソッド
        /// </summary>
        /// <param name="scheduleName">スケジュール名の配列</param>
        public void SetScheduleNameList(List<string> scheduleNameList)
        {
            // Appends every name in order and refreshes the view once at the end; a null list adds
            // nothing.
            if (scheduleNameList != null)
            {
                foreach (string scheduleName in scheduleNameList)
                {
                    ScheduleNameView scheduleNameView = new ScheduleNameView(scheduleName);

                    if (scheduleNameView != null)
                    {
                        _scheduleNames.Add(scheduleNameView);
                    }

                }

                // Any exception from the refresh is swallowed, so the names stay added even if the
                // view cannot refresh.
                try
                {
                    _collectionViewSchedule.View.Refresh();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 戻るボタン登録用メソッド
        /// </summary>
        /// <param name="action">戻るボタンAction</param>
        public void CancelScheduleSelect(Action action)
        {
            // Must be registered before Cancel runs, because Cancel_Executed calls it without a
            // null check.
            _action = action;
        }


        /// <summary>
        /// 閉じるボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The control is hidden before the callback, so the callback sees it collapsed.
            this.Visibility = Visibility.Collapsed;
            _action();
        }

        /// <summary>
        /// 決定ボタン制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts false and is only ever set to true. With a check, a selected item
            // plus a check returning false enables Save; a check returning true keeps it disabled.
            if (_check != null)
            {
                // カレンダー自動スイッチ用
                if (ScheduleListbox.SelectedItem != null && !_check())
                {
                    e.CanExecute = true;
                }
            }
            else
            {   //master edit ,scheduleEventEdit
                if (ScheduleListbox.SelectedItem != null)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// 決定ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If a master-edit callback exists and an item is selected, only that callback runs.
            // Otherwise the confirm callback gets (null, null, name). The name is "" when nothing
            // is selected.
            string masterEdit = null;
            ScheduleMasterDataEditUserControl scheduleMasterDataEditUserControl = null;
            string scheduleName = "";

            if (ScheduleListbox.SelectedItem != null)
            {
                scheduleName = ((ScheduleNameView)ScheduleListbox.SelectedItem)._scheduleName;

                if (_callbackMasterEdit != null)
                {
                    _callbackMasterEdit((ScheduleListbox.SelectedItem as ScheduleNameView).ScheduleName);
                    masterEdit = "masterEdit";
                }
            }


            this.Visibility = Visibility.Collapsed;

            // The marker is set only on the master-edit path, so the two callbacks never both run
            // for one save.
            if (masterEdit != "masterEdit")
            {
                _confirmSelectSchedule(masterEdit, scheduleMasterDataEditUserControl, scheduleName);
            }
        }

        /// <summary>
        /// Double-click calls Save_Executed directly, so it does not go through Save_CanExecute;
        /// the status check is repeated here by hand.
        /// </summary>
        private void ScheduleListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ScheduleListbox.SelectedItem != null)
            {
                if (_check != null && !_check())
                {
                    Save_Executed(null, null);
                }

                // スケジュール起動時

                if (_startUp != null)
                {
                    Save_Executed(null, null);
                }
            }
        }
    }
}
