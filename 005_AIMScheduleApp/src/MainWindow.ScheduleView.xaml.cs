/*
 * Handles choosing, showing and editing broadcast schedules in the main window. The
 * operating-schedule overlay calls ConfirmSelectSchedule, which sets the offset and passes the
 * chosen entry to ViewScheduleList. ViewScheduleList deep-copies that entry into the base, copy
 * and now-operating fields, binds the now-operating list to the window's collection view, finds
 * the next pending event and links back the event that is playing. The master-schedule overlay
 * calls callback instead: it copies the chosen master on a background thread, then fills an editor
 * on the UI thread. GetScript collects scripts into _scripts, and CreateCategroyGroupingList
 * groups them by category for that editor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;
using IXTERIX.Exceptions;
using AIM.Core;
using AIM.ScheduleApp.Touch;
using System.Collections.Generic;
using System.Linq;
using System.IO.Pipes;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using AIM.ScheduleApp.DataViews;
using IXTERIX.Scheduling;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged, IRemotePlayAgent
    {
        /// <summary>
        /// Clears earlier overlap marks, then flags every entry whose StartDate matches an earlier
        /// entry's. The first entry at a time is kept. With starts 9:00, 9:00 and 9:05, only the
        /// second 9:00 entry is flagged and cancelled.
        /// </summary>
        private ObservableCollection<ScheduleInfoView> CheckTimeOverlap (IEnumerable<ScheduleInfoView> schedule)
        {
            if (schedule != null)
            {
                // The argument must be an ObservableCollection at run time; the cast only changes
                // the static type, so the edits below reach the caller's items.
                var data = (ObservableCollection<ScheduleInfoView>)schedule;

                // Only marks this method set earlier are reset, so an entry whose twin has since
                // gone becomes active again, while other notices stay.
                for(int i = 0; i < data.Count(); i++)
                {
                    if (data[i].Notify == "時刻重複")
                    {
                        data[i].Notify = "";
                        data[i].IsEventCancel = false;
                    }
                }

                var hash = new HashSet<DateTime>();
                foreach (var ele in data)
                {
                    // Because of the && order, hash.Add runs only for entries without those two
                    // notices, so such entries never claim a start time and cannot make a later
                    // entry a duplicate.
                    if (ele.Notify != "放送内容取得不可" && ele.Notify != "除外イベント" && !hash.Add(ele.StartDate))
                    {
                        // An entry whose content is "-" gets the content-unavailable notice
                        // instead of the overlap notice; both cases are cancelled.
                        if(ele.Naiyou != "-")
                        {
                            ele.Notify = "時刻重複";
                            ele.IsEventCancel = true;
                        }
                        else
                        {
                            ele.Notify = "放送内容取得不可";
                            ele.IsEventCancel = true;
                        }
                    }                
                }
            }

            // The new collection holds the same item objects, so the marks set above show through
            // both collections.
            return new ObservableCollection<ScheduleInfoView>(schedule);
        }
        #region ScheduleApp向けの処理で使用するメソッド
        /// <summary>
        /// Only keys with at least three underscore-separated parts are requested; a key such as
        /// "a_b" is skipped. Each script that arrives is stored with its key in _scripts.
        /// </summary>
        private void GetScript()
        {
            for (int i = 0; i < _keys.Count; i++)
            {
                // The key is read into a local on each pass, so every callback captures its own
                // key.
                var key = _keys[i];
                var keys = key.Split('_');
                if (keys != null && keys.Length >= 3)
                {
                    GetScript(key, (script, business) =>
                    {
                        _scripts.Add(new KeyValuePair<string, Script>(key, script));
                    });
                }
            }
            // The grouping reads _scripts as it stands when this line runs.
            CreateCategroyGroupingList(_scripts);
        }

        // スケジュールを運用スケジュールとして表示 並びにマスタースケジュール編集モードを開始
        public void ViewScheduleList(object item, bool canSchedulePlay, string pathFrom)
        {
            // Three kinds of item are handled: a schedule name, a name–schedule pair, or a bare
            // schedule collection. Only the bare-collection case reuses the caller's list without
            // copying.
            Log.WriteEntry("ViewScheduleList", "ViewScheduleList 実行");
            // 非常口アナウンス、電話業務、3ルートアナウンス、番線表示、乗車案内放送、の運用スケジュールボタンを押下時に保持しているボタンの名称から運用するスケジュールを検索、取得する
            if (item is string)
            {
                var name = item as string;

                // An unknown name changes nothing, and the fields keep the schedule shown before.
                if(_masterScheduleList.Where(n => n.Key == name).Count() != 0)
                {
                    var selectSchedule = _masterScheduleList.Where(n => n.Key == name).FirstOrDefault();
                    ScheduleTitle = selectSchedule.Key;
                    // The master list is never bound directly. The base copy keeps edits off the
                    // master, and a second deep copy becomes the displayed list. copySchedule then
                    // replaces _copySchedule with a fresh copy of the base in the background, so
                    // _copySchedule later stops referring to the displayed list.
                    _baseOperatingSchedule = BinaryExtension.DeepCopy(selectSchedule.Value); // 運用スケジュール
                    _copySchedule = BinaryExtension.DeepCopy(_baseOperatingSchedule);
                    _nowOperatingSchedule = _copySchedule;
                    copySchedule(_baseOperatingSchedule);
                }                
            }
            // ボタン（就業前、終業後 など）の押下によって運用するスケジュールのセット
            if (item is KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<ScheduleInfoView>>)
            {
                var scheduleItem = (KeyValuePair<string, ObservableCollection<ScheduleInfoView>>)item;
                ScheduleTitle = scheduleItem.Key; // 滞留対策とか
                _baseOperatingSchedule = BinaryExtension.DeepCopy(scheduleItem.Value);
                _copySchedule = BinaryExtension.DeepCopy(_baseOperatingSchedule);
                _nowOperatingSchedule = _copySchedule;

                copySchedule(_baseOperatingSchedule);
            }
            // ボタンで運用スケジュールをセットしたときは、 上の処理が実行され _nowOperatingSchedule に値がセットされるので、下の処理は実行されない
            else if (item is ObservableCollection<ScheduleInfoView>) 
            {
                // スケジュール取消・崩れ時間削除を行っているときは、こちら
                _nowOperatingSchedule = (ObservableCollection<ScheduleInfoView>)item;
            }

            // With no title, nothing is bound and the schedule selection screen is opened instead.
            if (ScheduleTitle != null)
            {
                // The key must match the resource name exactly as it is declared, spelling
                // included.
                _collectionViewSchedule = (System.Windows.Data.CollectionViewSource)this.Resources["ScheudleViewSource"];
                _collectionViewSchedule.Source = (_nowOperatingSchedule);

                #region 起動時に開始時間とスケジュールの順番を計算
                try
                {
                    if (_nowOperatingSchedule != null)
                    {
                        // 現在時刻の解析時間
                        int parseNowTime = operationTimeToAnalysisTime(null);
                        // The next event is the first entry in list order that is later than now
                        // and not cancelled. With analysis times 900, 1000 and 1100 and now at
                        // 950, the 1000 entry is chosen. Any exception here is swallowed and
                        // leaves _timelist unchanged.
                        _timelist = _nowOperatingSchedule.Where(sc => sc.AnalysisTime > parseNowTime && sc.IsEventCancel == false).FirstOrDefault();
                    }
                }
                catch {; }
                #endregion

                var hour = 0;
                var minute = 0;
                // ScheduleOffsetList.Offset を分解して _nowOffsetTime をセット
                if (_nowOperatingSchedule.Count > 0)
                {
                    // The offset is read as "H:mm" from the first entry; "04:30" gives hour 4 and
                    // minute 30. An empty schedule takes the offset listed for its title instead,
                    // or 00:00 if none is listed.
                    var splitOffset = _nowOperatingSchedule.FirstOrDefault().Offset.Split(':');
                    hour = int.Parse(splitOffset[0]);
                    minute = int.Parse(splitOffset[1]);

                }
                else if (_assembleScheduleFileOffsetList != null)
                {
                    var data = _assembleScheduleFileOffsetList.Where(param => param._name == ScheduleTitle).FirstOrDefault();
                    if (data != null)
                    {
                        var splitOffset = data._offset.Split(':');
                        hour = int.Parse(splitOffset[0]);
                        minute = int.Parse(splitOffset[1]);
                    }
                }
                // With an offset of 04:30, the stored time becomes today at 04:30 and then
                // tomorrow at 04:30 after the next line.
                _nowOffsetTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, hour, minute, 0); // Offset時刻を一時保存
                _nowOffsetTime = _nowOffsetTime.AddDays(1); // _nowOffsetTimeを一日進める。次回起動時に経過時間の算出に使用

                // Only the ClearSchedule and Schedule_timer paths keep the current play flag; any
                // other caller turns playing on.
                if (pathFrom != "ClearSchedule" && pathFrom != "Schedule_timer")
                {
                    _canSchedulePlay = true;
                }
                // 運用スケジュールを開始後、Status を変更
                Status = "スケジュール運用中";

                // This lets the bound list be changed from non-UI threads, using a new lock object
                // on each call.
                BindingOperations.EnableCollectionSynchronization(_nowOperatingSchedule, new object());

                // The displayed list is a fresh copy, so the playing event is found again by
                // analysis time and key. If no entry matches, the reference becomes null and no
                // status is set.
                if (IsPlaying && _canSchedulePlay && pathFrom != "CollapsedScheduleCancelUserControlGrid" && _nowPlayingScheduleEvent != null)
                {
                    _nowPlayingScheduleEvent = _nowOperatingSchedule.Where(n => n.AnalysisTime == _nowPlayingScheduleEvent.AnalysisTime && n.Key == _nowPlayingScheduleEvent.Key).FirstOrDefault();
                    if (_nowPlayingScheduleEvent != null)
                    {
                        _nowPlayingScheduleEvent.Status = ScheduleStatus.OnAir;
                        _nowPlayingScript = _nowPlayingScheduleEvent.ScriptData;
                    }
                }

            }
            else
            {
                StartUpSelectScheduleUserControl();
            }
        }

        /// <summary>
        /// Cancels any copy still pending, then deep-copies on the thread pool. Callers do not
        /// wait, so _copySchedule is updated some time after the call returns.
        /// </summary>
        private async void copySchedule(ObservableCollection<ScheduleInfoView> schedule)
        {
            if (_ctForCopySch != null)
            {
                _ctForCopySch.Cancel();
                _ctForCopySch = null;
            }
            // Each call gets its own token source, so only the newest request can write its copy.
            _ctForCopySch = new CancellationTokenSource();
            var ct = _ctForCopySch.Token;
            try
            {
                await Task.Run(() =>
                {
                    var copy = BinaryExtension.DeepCopy(schedule);
                    // A copy cancelled by a newer request ends here and writes nothing.
                    ct.ThrowIfCancellationRequested();
                    _copySchedule = copy;
                    _ctForCopySch = null ;
                }, ct);
            }
            catch (OperationCanceledException)
            {
            }
        }
        /// <summary>
        /// マスタースケジュール編集で使用する放送内容の一覧
        /// </summary>
        private void CreateCategroyGroupingList(List<KeyValuePair<string, Script>> scripts)
        {
            // Each button title becomes a token such as "_A_". Every script whose key contains it,
            // for example "x_A_y", joins that category's list, so a script can appear under
            // several categories. Existing lists are replaced.
            foreach (var category in _buttontitles.Select(obj => string.Format("_{0}_", obj)))
            {
                _categoryGroupingScriptList[category] = scripts.Select(obj => obj.Value).Where(script => script.Key.Contains(category)).ToList();
            }
        }

        #endregion

        #region 他Classで使用するメソッド
        /// <summary>
        /// Add the element to the grid registered by key.
        /// </summary>
        private bool RegisterUserVisual(string parentKey, UIElement elem)
        {
            // Returns false when no grid is registered under the key or when adding throws; only
            // BaseException errors are logged.
            try
            {
                if (!_grids.ContainsKey(parentKey)) return false;
                // A WPF element can have only one visual parent, so it is detached before it is
                // added.
                elem.VisualRemoveFromParent();
                _grids[parentKey].Children.Add(elem);
                return true;
            }
            catch (Exception e)
            {
                if (e is BaseException)
                {
                    Log.WriteException(e as BaseException);
                }
                return false;
            }
        }
        /// <summary>
        /// Global grids.( MainWindowOverlay Grid )
        /// </summary>
        private void ShowOverlayControl(UIElement element, System.Action notifyError)
        {
            // The element must already be a child of the "Overlay" grid; otherwise only
            // notifyError runs and visibility stays as it was.
            if (!_grids.ContainsKey("Overlay") || !(_grids["Overlay"].Children.Contains(element)))
            {
                notifyError?.Invoke();
                return;
            }

            foreach (var elm in _grids["Overlay"].Children.OfType<FrameworkElement>())
            {
                // Every other FrameworkElement child is hidden, which keeps its layout space.
                elm.Visibility = (elm == element) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        #endregion // Some methods defined externaly.
        internal void InitializeWindowClosed()
        {
            if (Properties.Settings.Default.FullScreen)
            {
                Topmost = true;
            }
        }
        /// <summary>
        /// 「運用スケジュール」ボタンをクリックした時の処理
        /// </summary>
        private void ShowScheduleSelectUserControl(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("運用スケジュール選択");
            // The control is built again each time it is opened, and only when it is not already
            // shown.
            if (!MainWindowOverlay.Children.Contains(_selectScheduleUserControl))
            {
                _selectScheduleUserControl = new AIM.ScheduleApp.Touch.ScheduleSelectUserControl(null, ConfirmSelectSchedule, null, PlayStatusCheck);
                if (_masterScheduleList.Keys != null)
                {
                    _selectScheduleUserControl.SelectControlTitle = "運用スケジュールの選択";
                    _selectScheduleUserControl.LabelContent = "運用するスケジュールを選択してください";
                    _selectScheduleUserControl.SelectButtonContent = "確定";
                    _selectScheduleUserControl.CancelScheduleSelect(RemoveScheduleSelectUserControl);
                    // Names are listed in the order the master list enumerates them.
                    var keys = _masterScheduleList.Select(n => n.Key).ToList();
                    _selectScheduleUserControl.SetScheduleNameList(keys);
                }
                _selectScheduleUserControl.Visibility = Visibility.Visible;
                MainWindowOverlay.Children.Add(_selectScheduleUserControl);
                MainWindowOverlay.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 「マスタースケジュール」ボタンをクリックした時の処理 
        /// </summary>
        private void ShowMasterScheduleSelectUserControl()
        {
            // Opening a master schedule is refused while the status shows master editing is in
            // progress.
            if (Status == "マスタースケジュール編集中")
            {
                MessageBox.Show("現在マスタースケジュール編集中です。" + Environment.NewLine + "マスタースケジュール保存後に実行してください。", "多言語簡易スケジュール放送ソフトウェア", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Console.WriteLine("マスタースケジュール選択");
            if (!MainWindowOverlay.Children.Contains(_selectMasterScheduleUserControl))
            {
                // callback is the handler this control calls with the chosen master name.
                _selectMasterScheduleUserControl = new AIM.ScheduleApp.Touch.ScheduleSelectUserControl(ConfirmSelectSchedule, _masterScheduleList, callback);
                if (_masterScheduleList.Keys != null)
                {
                    _selectMasterScheduleUserControl._startUp = "マスターセレクト";
                    _selectMasterScheduleUserControl.SelectControlTitle = "マスタースケジュールの編集";
                    _selectMasterScheduleUserControl.LabelContent = "編集するマスタースケジュールを選択してください";
                    _selectMasterScheduleUserControl.SelectButtonContent = "選択";
                    _selectMasterScheduleUserControl.CancelScheduleSelect(RemoveScheduleSelectUserControl);
                }
                _selectMasterScheduleUserControl.Visibility = Visibility.Visible;
                MainWindowOverlay.Children.Add(_selectMasterScheduleUserControl);
                MainWindowOverlay.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the master editor, copies the chosen schedule off the UI thread and then, through
        /// the dispatcher, fills the editor and shows it. The overlay is removed once the
        /// background work ends. BeginInvoke does not wait, so the editor may appear after that.
        /// </summary>
        private async void callback(string name)
        {
            ScheduleMasterDataEditUserControl.offsetlist = _assembleScheduleFileOffsetList;
            var masterEditControl = _masterEditControl = new ScheduleMasterDataEditUserControl(_masterScheduleList, _categoryGroupingScriptList);

            masterEditControl.SetOffsetTime(_nowOffsetTime);
            masterEditControl.Attach(this);

            await Task.Run(() =>
            {
                // The deep copy keeps edits away from _masterScheduleList itself.
                var selectedMasterSchedule = _masterScheduleList.FirstOrDefault(n => n.Key == name).DeepCopy();
                _selectMasterSchedule = new KeyValuePair<string, ObservableCollection<ScheduleInfoView>>(selectedMasterSchedule.Key, selectedMasterSchedule.Value);

                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    masterEditControl.SetScheduleData(_selectMasterSchedule);
                    masterEditControl.GridChange(CollapsedEditControlGridForMaster, ControlGridVisible, CollapsedScheduleCancelUserControlGrid, StayScheduleEventEdit, VisibleUserControlGrid);

                    UserControlGrid.Children.Add(masterEditControl);
                    UserControlGrid.Visibility = Visibility.Visible;

                    ScheduleTitle = name;
                    Status = "マスタースケジュール編集中";
                    MasterEditButtons.Visibility = Visibility.Visible;
                }));

            });



            // The GETVARIABLES entry is taken out of the call table once master editing starts.
            if (_callTable.ContainsKey(RemotePlayCommand.GETVARIABLES))
            {
                _callTable.Remove(RemotePlayCommand.GETVARIABLES);
            }

            RemoveScheduleSelectUserControl();
        }
        /// <summary>
        /// 項目選択によって後の処理を変更する
        /// </summary>
        private void ConfirmSelectSchedule(string mode, ScheduleMasterDataEditUserControl masterEditUserControl, string scheduleName)
        {
            // "masterEdit" only shows the user control grid and closes the overlay; any other mode
            // selects an operating schedule.
            if (mode == "masterEdit")
            {
                UserControlGrid.Visibility = Visibility.Visible;

                RemoveScheduleSelectUserControl();
            }
            else
            {
                // An unknown name passes a null key here, and the offset below then falls back to
                // Settings.Offset.
                RecalculationAnalysisTime(_masterScheduleList.FirstOrDefault(n => n.Key == scheduleName).Key);
                var tmpSchedule = _masterScheduleList.FirstOrDefault(n => n.Key == scheduleName);
                _operationgScheduleName = tmpSchedule.Key;
                DateTime parseOffsetTime;
                var offsetEntry = _assembleScheduleFileOffsetList.FirstOrDefault(n => n._name == _operationgScheduleName);
                // The offset comes from the schedule's entry in the offset file, or else from
                // Settings.Offset. If neither parses, _lastCheckTime and _nowOffsetTime keep their
                // old values.
                if (DateTime.TryParse(offsetEntry != null ? offsetEntry._offset : Settings.Offset, out parseOffsetTime))
                {
                    _lastCheckTime = SearchOffset(_parseTime, parseOffsetTime.Hour, parseOffsetTime.Minute);
                    _nowOffsetTime = parseOffsetTime; // ViewScheduleList below finds the next event with this offset
                }

                // 運用スケジュール順実行モード企画停止中
                _canSchedulePlay = false;

                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    ScheduleEditGrid.Visibility = Visibility.Visible;
                }));

                // The selected entry is a name–schedule pair, so ViewScheduleList takes its
                // copying branch. Because the path is not ClearSchedule or Schedule_timer, the
                // flag cleared above is set true again there.
                ViewScheduleList(tmpSchedule, _canSchedulePlay, "ConfirmSelectSchedule");

                RemoveScheduleSelectUserControl();
            }
        }

        /// <summary>
        /// マスタースケジュール名を選択する画面を画面上から削除する
        /// </summary>
        private void RemoveScheduleSelectUserControl()
        {
            // A control that is not in the overlay is left alone, so this can be called with
            // either, both or neither shown.
            if (MainWindowOverlay.Children.Contains(_selectScheduleUserControl))
            {
                MainWindowOverlay.Children.Remove(_selectScheduleUserControl); // 運用スケジュール
            }
            if (MainWindowOverlay.Children.Contains(_selectMasterScheduleUserControl))
            {
                MainWindowOverlay.Children.Remove(_selectMasterScheduleUserControl);
            }
        }

        #region Communication Process.

        /// <summary>
        /// On a non-UI thread, re-runs itself synchronously through the dispatcher and returns. If
        /// Invoke throws, the error is swallowed and Close is tried on the current thread, where
        /// any exception is also swallowed.
        /// </summary>
        private void CloseByCode()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        CloseByCode();
                    });

                    return;
                }
                catch
                {; }
            }
            try
            {
                Close();
            }
            catch
            {; }
        }



        #endregion // Communication Process
    }
}
