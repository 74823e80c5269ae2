/*
 * Displays one named master schedule as a list of ScheduleInfoView rows, flags rows whose start
 * times collide, and writes edits back to a schedule XML file. Initialize and ViewSchedule wrap
 * ScheduleInfo items as views, sort them by AnalysisTime and run CheckTimeOverlap. Each of these
 * replaces the _schedules instance, so the CollectionViewSource must be pointed at the new
 * collection every time. Create, copy, edit, close and delete commands are passed outward through
 * internal events, and deletion runs only when a ConfirmDelete subscriber calls back.
 * SaveMasterSchedule updates the in-memory _master entry first, then rebuilds the matching
 * schedules element in the XML and saves it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using System.ComponentModel;
using Plugin.SchedulePlay.AimDefault.Touch;
using System.Windows;
using static Plugin.SchedulePlay.AimDefault.AssembleScheduleFile;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class MasterScheduleEventList : UserControl, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// View source taken from the XAML resources; its Source is reassigned whenever _schedules
        /// is replaced or pruned.
        /// </summary>
        private CollectionViewSource _collectionViewSchedule;
        
        /// <summary>
        /// Rows currently shown. Initialize and the ViewSchedule overloads replace this instance,
        /// while AddSchedule and DeleteButton_Checked change it in place.
        /// </summary>
        public ObservableCollection<ScheduleInfoView> _schedules = new ObservableCollection<ScheduleInfoView>();

        private string mode = "masterEdit";

        private Action<bool, Action<object, ExecutedRoutedEventArgs>, string> _controlGridVisible;
        private Action<object, string, ObservableCollection<ScheduleInfoView>> _collapsedScheduleCancelUserControlGrid;

        private Action _stayScheduleEventEdit;

        private Dictionary<string, int> _columns;

        private Action<ScheduleEventEditUserControl> _visibleUserControlGrid;

        public KeyValuePair<string, ObservableCollection<ScheduleInfoView>> _edittedSchedule;


        /// <summary>
        /// Schedule lists keyed by schedule name; SaveMasterSchedule overwrites the entry whose key
        /// equals ScheduleTitle.
        /// </summary>
        public Dictionary<string, ObservableCollection<ScheduleInfo>> _master;
        private Dictionary<string, List<Script>> _scriptList;
        private Action<bool, Action<object, ExecutedRoutedEventArgs>, string> _masterEditControlGridCollapsed;

        #endregion


        #region Public Properties

        public static List<ScheduleOffsetList> offsetlist;

        #endregion


        #region Events

        /// <summary>
        /// For CreateNewEvent, CopyEvent and EditEvent the sender is the current _schedules
        /// collection. ConfirmDelete carries DeleteButton_Checked as the action to run once
        /// deletion is confirmed.
        /// </summary>
        internal event EventHandler CreateNewEvent;
        internal event EventHandler<ScheduleInfoView> CopyEvent;
        internal event EventHandler<ScheduleInfoView> EditEvent;
        internal event EventHandler<Action<object, RoutedEventArgs>> ConfirmDelete;
        internal event EventHandler Closed;
        internal event EventHandler<ObservableCollection<ScheduleInfoView>> HideMasterUi;

        #endregion


        #region Private Fields

        private DateTime _offset;
        /// <summary>
        /// Reference time converted by operationTimeToAnalysisTime; TimeManager overwrites it only
        /// with non-null values.
        /// </summary>
        public DateTime _parseTime = DateTime.Now;

        #endregion

        #region ParsedTime

        private bool _isInitialized;

        #endregion


        #region Public Fields


        /// <summary>
        /// When set, its hour and minute replace Settings.Offset in operationTimeToAnalysisTime.
        /// </summary>
        public DateTime? _nowOffsetTime = null;

        #endregion

        public MasterScheduleEventList()
        {
            InitializeComponent();

            // The resource key must match the XAML key exactly, or the cast fails at construction.
            _collectionViewSchedule = (CollectionViewSource)Resources["ScheudleViewSource"];

            _collectionViewSchedule.Source = _schedules;
            // Allows bindings to use the collection created here from other threads, with a fresh
            // object as the lock.
            BindingOperations.EnableCollectionSynchronization(_schedules, new object());

            // Binding against the control itself lets the XAML read ScheduleTitle, which raises
            // PropertyChanged when set.
            DataContext = this;

        }

        /// <summary>
        /// Sets the title, wraps each schedule as a view, sorts ascending by AnalysisTime, flags
        /// overlaps and binds the result. Unlike ViewSchedule, it takes no callback and leaves the
        /// selection untouched.
        /// </summary>
        public void Initialize(ObservableCollection<ScheduleInfo> schedules, string name)
        {
            ScheduleTitle = name;
            
            _schedules = ToScheduleInfoView(schedules);
            
            var SortedSchedules = _schedules.OrderBy(item => item.AnalysisTime).ToArray();
            
            // The sorted array is wrapped in an ObservableCollection because CheckTimeOverlap
            // casts its argument to that type and would throw on a plain array.
            var checkedSchedules = CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(SortedSchedules));
            
            _schedules = checkedSchedules;
            _collectionViewSchedule.Source = _schedules; _isInitialized = true;
        }

        /// <summary>
        /// Appends without sorting or an overlap check; the bound view picks up the additions
        /// through collection change notifications.
        /// </summary>
        public void AddSchedule(ObservableCollection<ScheduleInfo> schedules)
        {
            foreach (var item in schedules)
            {
                var scheduleInfoView = new ScheduleInfoView(item);
                _schedules.Add(scheduleInfoView);
            }
        }

        /// <summary>
        /// Produces one view per schedule, in the same order.
        /// </summary>
        private ObservableCollection<ScheduleInfoView> ToScheduleInfoView(ObservableCollection<ScheduleInfo> schedules)
        {
            var scheduleInfoViews = new ObservableCollection<ScheduleInfoView>();

            foreach (var item in schedules)
            {
                var scheduleInfoView = new ScheduleInfoView(item);
                scheduleInfoViews.Add(scheduleInfoView);
            }

            return scheduleInfoViews;
        }

        #region ScheduleEventListBox Property

        #region Title

        private string _title;



        /// <summary>
        /// Used both as the displayed title and as the key for finding the _master entry and the
        /// XML schedules element whose name attribute matches.
        /// </summary>
        public string ScheduleTitle
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("ScheduleTitle"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region CheckTimeOverlap

        /// <summary>
        /// Runs two passes over the rows. The first clears any earlier "時刻重複" mark and its cancel
        /// flag, so rerunning after edits leaves no stale marks. The second adds each StartDate to
        /// a set, skipping rows already marked "放送内容取得不可" or "除外イベント". A row whose StartDate is
        /// already in the set is cancelled and marked "時刻重複", or "放送内容取得不可" when Naiyou is "-". For
        /// rows at 09:00, 09:00 and 09:30 in that order, only the second 09:00 row is flagged, so
        /// the order passed in decides which row survives.
        /// </summary>
        public ObservableCollection<ScheduleInfoView> CheckTimeOverlap(IEnumerable<ScheduleInfoView> schedule)
        {
            if (schedule != null)
            {
            var schedules = (ObservableCollection<ScheduleInfoView>)schedule;

            for (int i = 0; i < schedules.Count(); i++)
            {
                if(schedules[i].Notify == "時刻重複")
                {
                    schedules[i].Notify = "";
                    schedules[i].IsEventCancel = false;
                }
            }

            // DateTime equality compares date and time together, so equal clock times on different
            // dates do not collide.
            var list = new HashSet<DateTime>();

            foreach (var item in schedules)
            {
                if(item.Notify != "放送内容取得不可" && item.Notify != "除外イベント")
                {
                    if (!list.Add(item.StartDate))
                    {
                        if (item.Naiyou != "-")
                        {
                            item.Notify = "時刻重複";
                            item.IsEventCancel = true;
                        }
                        else
                        {
                            item.Notify = "放送内容取得不可";
                            item.IsEventCancel = true;
                        }
                    }
                }
            }
            }

            // The new collection holds the same row objects, so flags set above are visible
            // through both the argument and the result.
            return new ObservableCollection<ScheduleInfoView>(schedule);
        }

        #endregion

        #region operationTimeToAnalysisTimeTime

        /// <summary>
        /// Returns the seconds from the offset time to the time of day of _parseTime, wrapped into
        /// one day. Seconds are counted only when mode is null or empty. Example: with offset 04:00
        /// (14400) and _parseTime 02:30:15, an empty mode gives (9015 - 14400 + 86400) % 86400 =
        /// 81015, and a non-empty mode gives 81000. Adding 86400 before the modulo keeps the result
        /// non-negative, because both terms lie below one day.
        /// </summary>
        public int operationTimeToAnalysisTime(string mode)
        {
            string[] offsettimes;

            if (_nowOffsetTime != null)
            {
                // Invariant "HH:mm" yields two-digit 24-hour parts, so the split always gives hour
                // and minute.
                offsettimes = _nowOffsetTime?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture).Split(':');
            }
            else { offsettimes = Settings.Offset.Value.Split(':'); }

            // When the offset comes from Settings.Offset, it must have the form hour:minute, or
            // these parses fail.
            int hour = int.Parse(offsettimes[0]) ;
            int min = int.Parse(offsettimes[1]);

            int t_offset = hour * 3600 + min * 60;

            int h_notify = _parseTime.Hour;
            int m_notify = _parseTime.Minute;
           
            int s_notify = 0;

            if (string.IsNullOrEmpty(mode))
            {
                s_notify = _parseTime.Second;
            }

            int t_notify = h_notify * 3600 + m_notify * 60 + s_notify;

            int t_analysisTime = (t_notify - t_offset + 86400) % 86400;

            return t_analysisTime;
        }

        #endregion

        #region SetTimeManager

        /// <summary>
        /// A null time leaves the previous _parseTime in place.
        /// </summary>
        public void TimeManager(System.DateTime? time)
        {
            if (time != null)
            {
                _parseTime = (System.DateTime)time;
            }
        }

        #endregion

        #endregion

        #region EventHandler

        private void ScheduleEventListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ScheduleEventListBox.SelectedItem != null)
            {
                var item = (ScheduleInfoView)ScheduleEventListBox.SelectedItem;
            }
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Closed?.Invoke(sender, e);
        }

        private void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SaveMasterSchedule();
        }

        /// <summary>
        /// Saving is always enabled, even with an empty list.
        /// </summary>
        private void CommandBinding_SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #region SaveSchedule

        /// <summary>
        /// Prefers schedule.xml directly in the schedule folder and otherwise falls back to the
        /// primary subfolder without checking that the file exists there. A missing file or folder
        /// surfaces as an exception in SaveMasterSchedule's load step.
        /// </summary>
        private string GetScheduleFilePath()
        {
            string TargetScheduleFilePath;
            var checkScheduleFiles = Directory.GetFiles(Constz.Folder.Schedule, "schedule.xml"); //schedule フォルダに schedule.xml があるか
            if (checkScheduleFiles.Length != 0)
            {
                TargetScheduleFilePath = Path.Combine(Constz.Folder.Schedule, "schedule.xml"); // 編集するもの schedule.xml
            }
            else
            {
                TargetScheduleFilePath = Path.Combine(Path.Combine(Constz.Folder.Schedule, "primary"), "schedule.xml"); // 編集するもの primary/shedule.xml
            }
            return TargetScheduleFilePath;
        }

        /// <summary>
        /// Hides the control, stores the rows into _master and raises HideMasterUi before any file
        /// work. A failed load therefore still leaves the in-memory master updated. If no schedules
        /// element has a name equal to ScheduleTitle, the file is saved back with no change to any
        /// schedules element.
        /// </summary>
        public void SaveMasterSchedule()
        {
            Visibility = Visibility.Hidden;

            ObservableCollection<ScheduleInfo> schedules = new ObservableCollection<ScheduleInfo>();

            foreach (var item in _schedules)
            {
                schedules.Add(item.ToScheduleInfo(item));
            }

            // Dictionary keys are unique, so at most one entry is replaced.
            for (int i = 0; i < _master?.Count; i++)
            {
                if (_master?.ElementAt(i).Key == ScheduleTitle)
                {
                    _master[ScheduleTitle] = schedules;
                }
            }

            HideMasterUi?.Invoke(null, null);

            //--------　ファイル読み込み　--------//

            string XMLfilePath;
            XElement targetScheduleXML;
            try
            {
                XMLfilePath = GetScheduleFilePath();
                targetScheduleXML = XElement.Load(XMLfilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "マスタースケジュール保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only direct schedules children of the root are searched, and the first match is
            // used.
            var targetSchudeulePart = targetScheduleXML.Elements("schedules").Where(p => (string)p.Attribute("name") == ScheduleTitle).FirstOrDefault();

            //--------　ダイヤ保存　--------//

            if (targetSchudeulePart != null)
            {
                // Removes all child nodes but keeps the element's own attributes, so the entries
                // are rebuilt in the current list order.
                targetSchudeulePart.RemoveNodes();

                foreach (var ModifiedSchedule in _schedules)
                {
                    string chanelName = "";

                    if (ModifiedSchedule.Key != null)
                    {
                        // Keys are read as underscore-separated parts: part 0 is the channel name
                        // and part 2 is the title. A key with fewer than three parts gets an empty
                        // title.
                        chanelName = ModifiedSchedule.Key.Split('_')[0];

                        var xs = new XElement("schedule", ""); //<schedule>
                            
                            // ToLongTimeString formats with the current culture, so the stored
                            // time text follows the machine's settings.
                            xs.SetAttributeValue("time", ModifiedSchedule.StartDate.ToLongTimeString()); // 時間属性
                            xs.SetAttributeValue("scriptkey", ModifiedSchedule.Key); // スクリプトキー属性
                            var scriptKeyArray = ModifiedSchedule.Key.Split('_');
                            xs.SetAttributeValue("title", scriptKeyArray.Length > 2 ? scriptKeyArray[2] : "");        // 番組名属性
                            xs.SetAttributeValue("langs", ModifiedSchedule.Lang);    // 言語属性
                            xs.SetAttributeValue("repeat", ModifiedSchedule.Repeat); // 繰り返し属性
                            xs.SetAttributeValue("interval", ModifiedSchedule.TimeSpan);
                            // Each FixedBusiness entry becomes a variable child, except keys
                            // containing "ScheduleId". A value that parses as a date under a key
                            // containing "time" is written as a long time string, keyed "時刻" plus
                            // any text from the first "#" on. Example: "start_time#2" becomes
                            // "時刻#2". Other keys without "numeric" get the channel prefix, so
                            // "cast" on channel "ch1" becomes "ch1_cast".
                            if (ModifiedSchedule.FixedBusiness != null)
                            {
                                for (int j = 0; j < ModifiedSchedule.FixedBusiness.Data.Count; j++)
                                {
                                    var value = ModifiedSchedule.FixedBusiness.Data.ElementAt(j).Value;
                                    string key = ModifiedSchedule.FixedBusiness.Data.ElementAt(j).Key;
                                    XElement xv = null;
                                    if (!key.Contains("ScheduleId"))
                                    {
                                        string digit = null;
                                        DateTime parsedDate;
                                        if (DateTime.TryParse(value.ToString(), out parsedDate) && key.Contains("time"))
                                        {
                                            var option = key.IndexOf("#");
                                            string optionText = "";
                                            if (option >= 0) optionText = key.Substring(option);
                                            key = "時刻" + "" + optionText;
                                            xv = new XElement("variable", parsedDate.ToLongTimeString());
                                        }
                                        else
                                        {
                                            xv = new XElement("variable", value);
                                            if (key.IndexOf("numeric") < 0) key = chanelName + "_" + key;
                                            else if (key.IndexOf("numeric") >= 0)
                                            {
                                                var option = key.IndexOf("#");
                                                var eachvar = key.Split('_');
                                                if (eachvar.Count() > 1) digit = eachvar[1];
                                                string optionText = "";
                                                if (option >= 0) optionText = key.Substring(option);
                                                key = "数値" + optionText;
                                            }
                                        }

                                        xv.SetAttributeValue("key", key);

                                        // The digit is only set by the numeric branch, so other
                                        // variables carry no digit attribute.
                                        if (digit != null)
                                        {
                                            xv.SetAttributeValue("digit", digit);
                                        }

                                        xs.Add(xv);
                                    }
                                }
                            }

                            targetSchudeulePart.Add(xs);
                    }
                    else
                    {
                        // A row with a null Key is left out of the file. The exception is thrown
                        // only to be caught just below and logged with code 6011, and the loop
                        // continues.
                        try
                        {
                            throw new FileException(LogLevel.Alert, 6011, $"マスタースケジュール保存：{ModifiedSchedule.StartDate.ToLongTimeString()}のスクリプトキーがnullです", null);
                        }
                        catch (BaseException exception)
                        {
                            Log.WriteException(exception);
                        }
                    }
                }
            }
            //--------　ファイル保存　--------//

            try
            {
                // XMLfilePath is always assigned here, because a failed load returns early; the
                // existing file is overwritten.
                targetScheduleXML.Save(XMLfilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "マスタースケジュール保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        private void Create_NewEvent(object sender, ExecutedRoutedEventArgs e)
        {
            CreateNewEvent?.Invoke(_schedules, e);
        }

        /// <summary>
        /// Copying needs a selected row not marked "放送内容取得不可", while editing needs only a
        /// selection. Otherwise CanExecute stays at its default of false.
        /// </summary>
        private void Can_CopyEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ScheduleEventListBox != null && ScheduleEventListBox.SelectedItem != null && (ScheduleEventListBox.SelectedItem as ScheduleInfoView).Notify != "放送内容取得不可")
            {
                e.CanExecute = true;
            }
        }

        private void Can_EditEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ScheduleEventListBox != null && ScheduleEventListBox.SelectedItem != null)
            {
                e.CanExecute = true;
            }
        }

        private void Do_EditEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (ScheduleEventListBox != null && ScheduleEventListBox.SelectedItem != null)
            {
                var SelectedItem = ScheduleEventListBox.SelectedItem as ScheduleInfoView;
                EditEvent?.Invoke(_schedules, SelectedItem);
            }
        }

        private void Create_CopyEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (ScheduleEventListBox != null && ScheduleEventListBox.SelectedItem != null)
            {
                var SelectedItem = ScheduleEventListBox.SelectedItem as ScheduleInfoView;
                CopyEvent?.Invoke(_schedules, SelectedItem);
            }
        }

        /// <summary>
        /// Applies the header checkbox state to every row in the ListBox Items, so it follows the
        /// view's items rather than _schedules directly.
        /// </summary>
        private void DeleteCheckBoxAll_Checked(object sender, RoutedEventArgs e)
        {
            var check = DeleteCheckBoxAll.IsChecked == true ? true : false;
            
            var SelectedItems = ScheduleEventListBox.Items.Cast<ScheduleInfoView>().ToArray();

            if (SelectedItems != null)
            {
                // ToArray forces the lazy Select to run; without it no Delete flag would be
                // assigned.
                SelectedItems.Select(n => n.Delete = check).ToArray();
            }
        }

        /// <summary>
        /// Iterates over a snapshot, because removing from the collection while enumerating it
        /// would throw. This runs as the callback handed out through ConfirmDelete.
        /// </summary>
        private void DeleteButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_schedules != null)
            {
                foreach (var item in _schedules.ToArray())
                {
                    if (item.Delete)
                    {
                        _schedules.Remove(item);
                    }
                }
            }

            _collectionViewSchedule.Source = _schedules;
        }

        #endregion


        #region Public Methods

        public void SetOffsetTime(DateTime offset)
        {
            _offset = offset;
        }

        /// <summary>
        /// Follows the same pipeline as Initialize, then calls the callback with the new collection
        /// before it is bound, so the callback can adjust rows first. Afterwards it clears the
        /// selection and selects the first row in view order whose IsNearest is true.
        /// </summary>
        public void ViewSchedule(ObservableCollection<ScheduleInfo> schedules, Action<ObservableCollection<ScheduleInfoView>> callback)
        {

            var scheduleInfoViews = new ObservableCollection<ScheduleInfoView>();

            foreach (var item in schedules)
            {
                var scheduleInfoView = new ScheduleInfoView(item);
                scheduleInfoViews.Add(scheduleInfoView);
            }

            var SortedSchedules = scheduleInfoViews.OrderBy(item => item.AnalysisTime).ToArray();

            var checkedSchedules = CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(SortedSchedules));

            _schedules = checkedSchedules;

            if (callback != null)
            {
                callback(_schedules);
            }

            _collectionViewSchedule.Source = _schedules;

            ScheduleEventListBox.SelectedItem = null;

            for (int i = 0; i < ScheduleEventListBox.Items.Count; i++)
            {
                var schedule = ScheduleEventListBox.Items[i] as ScheduleInfoView;

                if (!schedule.IsNearest) continue;

                ScheduleEventListBox.SelectedIndex = i;

                break;
            }
        }

        /// <summary>
        /// Adopts the caller's collection as is, without sorting or overlap checks. Later in-place
        /// deletions therefore change the caller's instance too. A null collection is ignored and
        /// the callback is not called.
        /// </summary>
        public void ViewSchedule(ObservableCollection<ScheduleInfoView> schedules, Action<ObservableCollection<ScheduleInfoView>> callback)
        {
            if (schedules != null)
            {
                _schedules = schedules;

                if (callback != null)
                {
                    callback(_schedules);
                }
                _collectionViewSchedule.Source = _schedules;
                ScheduleEventListBox.SelectedItem = null;
            }
        }

        #endregion

        #region Executed

        /// <summary>
        /// Enabled once at least one row has its Delete flag set.
        /// </summary>
        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_schedules != null)
            {
                var schedulesArray = _schedules.ToArray().FirstOrDefault(n => n.Delete);

                if (schedulesArray != null)
                { e.CanExecute = true; }

            }
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is removed unless a ConfirmDelete subscriber invokes the passed handler;
            // with no subscriber, the command does nothing.
            ConfirmDelete?.Invoke(sender, DeleteButton_Checked);
        }

        #endregion

    }

}
