/*
 * Drives master schedule editing in the touch plugin: it opens a named master schedule in the
 * event list view, sends create, copy and edit requests to the event edit control, and merges a
 * saved edit back into the sorted, overlap-checked list. It also shows the confirmation and
 * selection overlays, and renames schedules both in the schedule XML file and in the in-memory
 * dictionary. The field _changeScheduleEventData carries state between calls: opening a schedule
 * clears it, the edit handler sets it, and MasterScheduleEdited uses it to replace that entry and
 * then clears it. FixedBusiness builds a Business holding one value per variable prompt, taken
 * from an existing Business.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Threading.Tasks;
using IXTERIX.Broadcasting;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using IXTERIX.Extensions;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class TouchPlugin : PluginBase, ITouchPlugin
    {
        /// <summary>
        /// Builds a fresh Business keyed by the prompts rather than by biz, so every usable prompt
        /// key in others gets an entry. The exception is a numeric prompt when biz has data but no
        /// matching key. Prompts with a null key or hint are skipped.
        /// </summary>
        private IXTERIX.Broadcasting.Business FixedBusiness(IXTERIX.Broadcasting.Business biz, IEnumerable<VariablePrompt> others)
        {
            // Only this new object is filled; biz is only read.
            IXTERIX.Broadcasting.Business repairBusiness = new IXTERIX.Broadcasting.Business();
            repairBusiness.Key = "Traffic";

            foreach (VariablePrompt vp in others)
            {
                if (vp != null && vp.Key != null && vp.Hint != null)
                {
                    if (vp.Key.Contains("time"))
                    {
                        // Only the part before the first dot is matched. For "time.start" the
                        // prefix is "time", and the first data key containing "time" supplies the
                        // value.
                        string[] StrArray = vp.Key.Split('.');

                        foreach (var data in biz.Data)
                        {
                            if (data.Key.Contains(StrArray[0]))
                            {
                                repairBusiness.Data[vp.Key] = data.Value;
                                break;
                            }
                        }
                        // If no data key contains the prefix, the prompt still gets an entry, with
                        // a null value.
                        if (!repairBusiness.Data.Keys.Contains(vp.Key))
                        {
                            repairBusiness.Data[vp.Key] = null;
                        }
                    }
                    else if (vp.Key.Contains("numeric"))
                    {
                        if (biz.Data.Count > 0)
                        {
                            foreach (KeyValuePair<string, dynamic> data in biz.Data)
                            {
                                // Numeric keys are expected as "name_digits", the form
                                // MasterScheduleEdited writes. For "numeric1_4" the name is
                                // "numeric1" and the length is "4". A key with no underscore uses
                                // the default length of 3.
                                string[] numeric = data.Key.Split('_');

                                string length = "3";
                                if (numeric.Count() > 1)
                                {
                                    length = numeric[1];
                                }

                                //先頭の0文字消去
                                string cutNumericValue;
                                // A value longer than the digit count becomes "0". For example,
                                // with a length of 3, "1234" gives "0" and "12" stays "12".
                                // int.Parse throws if the suffix is not an integer.
                                if (int.Parse(length) < data.Value.Length)
                                {
                                    cutNumericValue = "0";
                                }
                                else
                                {
                                    cutNumericValue = data.Value;
                                }

                                // The prompt key must equal the name part exactly. If several data
                                // keys share that name, the last one wins. If none match, no entry
                                // is made for this prompt.
                                if (vp.Key == numeric[0])
                                {
                                    repairBusiness.Data[vp.Key] = cutNumericValue;
                                }
                            }
                        }
                        else
                        {
                            // Used only when biz has no data at all.
                            repairBusiness.Data[vp.Key] = vp.InitValue;
                        }


                    }
                    else
                    {
                        KeyValuePair<string, object> num = (biz.Data as Dictionary<string, object>).FirstOrDefault((n) => n.Key == vp.Key);

                        if (num.Key != null)
                        {
                            repairBusiness.Data[num.Key] = num.Value;
                        }
                        else
                        {
                            if (!repairBusiness.Data.Keys.Contains(vp.Key))
                                repairBusiness.Data[vp.Key] = vp.Text;
                        }
                    }
                }
            }
            return repairBusiness;
        }

        #region マスタスケジュール
        /// <summary>
        /// Runs as async void from a UI event, so an exception after the await is raised on the
        /// dispatcher rather than returned to the sender. That includes a KeyNotFoundException when
        /// name is missing from _masterScheduleList.
        /// </summary>
        async void CreateMasterEventListUi(object sender, string name)
        {
            //一応リストの選択状態を未選択にしておく
            _masterScheduleSelectUserControl.ScheduleListbox.SelectedIndex = -1;

            //オフセット取得
            MasterScheduleEventListUi._master = _masterScheduleList;
            // Uses the offset stored for this name. If none is found, the global setting is used.
            // DateTime.Parse also throws on a malformed offset.
            var repairOffset = _scheduleData._scheduleOffsetList.FirstOrDefault((n) => n._name == name);
            string offset = repairOffset != null ? repairOffset._offset : Settings.Offset.Value;
            _masterScheduleEventEditUserControl._offset = DateTime.Parse(offset);

            //マスタ編集スケジュール格納変数 初期化
            if (_changeScheduleEventData != null)
                _changeScheduleEventData = null;

            // The copy and SetSchedules run off the UI thread. The collection returned by DeepCopy
            // is what the list view gets, not the stored entry.
            await Task.Run(() =>
            {
                //受け取ったタイトル着色済みObservableCollection<ScheduleInfo>をDeepCopy
                ObservableCollection<ScheduleInfo> schedules = _masterScheduleList[name].DeepCopy();
                //_schedules格納
                SetSchedules(ref schedules);
                //UI動いてくれないとか思うので狭い時間
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // WPF controls must be touched on the UI thread, so showing the list is queued
                    // through the dispatcher.
                    MasterScheduleEventListUi.Initialize(schedules, name);
                    // PlayNow stays hidden while the master list is shown.
                    // MasterScheduleListUi_HideMasterUi restores it.
                    _manualPlayUserControl.PlayNow.Visibility = System.Windows.Visibility.Collapsed;

                    this._host.ShowRegisterd(this, "Main", MasterScheduleEventListUi);
                }));
            });
        }

        void MasterScheduleListUi_HideMasterUi(object sender, ObservableCollection<ScheduleInfoView> e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // PlayNow comes back only when the running schedule is off, so it is not offered
                // while a schedule is active.
                if (!ScheduleListUi.ScheduleONStatus)
                {
                    _manualPlayUserControl.PlayNow.Visibility = Visibility.Visible;
                }
                this._host.ShowRegisterd(this, "Main", ScheduleListUi);
            }));
        }

        /// <summary>
        /// Closing the event list asks for confirmation instead of returning directly. The overlay
        /// gets SaveMasterSchedule as its callback, and the empty _mode marks this path as
        /// different from the edit control's "master" mode.
        /// </summary>
        void MasterScheduleEventListUi_Closed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _editConfirmUserControl._canSave = true;
                _editConfirmUserControl._masterCallback = MasterScheduleEventListUi.SaveMasterSchedule;
                _editConfirmUserControl.AttentionTextBlock.Text = "保存して戻る場合は「編集完了」ボタンを押してください";
                _editConfirmUserControl._mode = string.Empty;
                this._host.ShowRegisterd(this, "Overlay", _editConfirmUserControl);
                _manualPlayUserControl.Visibility = Visibility.Collapsed;
            }));
        }

        void MasterScheduleEventListUi_CreateNewEvent(object sender, EventArgs e)
        {
            // The sender is the event list's collection. If it is another type, the cast gives
            // null, and null is passed on to SelectMasterScheduleValue.
            ObservableCollection<ScheduleInfoView> schedules = sender as ObservableCollection<ScheduleInfoView>;

            // Does nothing unless both the script grouping list and the edit control exist.
            if (this._categoryGroupingScriptList != null && this._masterScheduleEventEditUserControl != null)
            {
                _masterScheduleEventEditUserControl.Clear();
                _masterScheduleEventEditUserControl.SelectMasterScheduleValue(schedules);
                _masterScheduleEventEditUserControl.ModeStatus("master");
                this._host.ShowRegisterd(this, "Main", this._masterScheduleEventEditUserControl);
            }
        }

        /// <summary>
        /// A copy opens in plain "master" mode and does not set _changeScheduleEventData, so saving
        /// it adds a new entry. The edit control gets a DeepCopy of the entry with the current
        /// operation offset.
        /// </summary>
        void MasterScheduleEventListUi_CopyEvent(object sender, ScheduleInfoView e)
        {
            ObservableCollection<ScheduleInfoView> schedules = sender as ObservableCollection<ScheduleInfoView>;

            if (this._categoryGroupingScriptList != null && this._masterScheduleEventEditUserControl != null)
            {
                _masterScheduleEventEditUserControl.Clear();
                _masterScheduleEventEditUserControl.LanguageListbox.SelectedIndex = -1;
                _masterScheduleEventEditUserControl.SelectMasterScheduleValue(schedules);
                _masterScheduleEventEditUserControl.ModeStatus("master");
                _masterScheduleEventEditUserControl.SetCopyEvent(e.DeepCopy(), this._nowOperationOffset);
                this._host.ShowRegisterd(this, "Main", this._masterScheduleEventEditUserControl);
            }
        }

        /// <summary>
        /// Unlike a copy, this uses "masterDoEdit" mode and remembers the original entry by
        /// reference. MasterScheduleEdited can then find that entry and replace it.
        /// </summary>
        void MasterScheduleEventListUi_EditEvent(object sender, ScheduleInfoView e)
        {
            ObservableCollection<ScheduleInfoView> schedules = sender as ObservableCollection<ScheduleInfoView>;

            if (this._categoryGroupingScriptList != null && this._masterScheduleEventEditUserControl != null)
            {
                _masterScheduleEventEditUserControl.Clear();
                _masterScheduleEventEditUserControl.LanguageListbox.SelectedIndex = -1;
                _masterScheduleEventEditUserControl.SelectMasterScheduleValue(schedules);
                _masterScheduleEventEditUserControl.ModeStatus("masterDoEdit");
                _changeScheduleEventData = e;
                _masterScheduleEventEditUserControl.SetCopyEvent(e.DeepCopy(), this._nowOperationOffset);
                this._host.ShowRegisterd(this, "Main", this._masterScheduleEventEditUserControl);
            }
        }

        #region マスタスケジュール編集
        /// <summary>
        /// The item list has a fixed layout: [0] Script, [1] DateTime start, [2] Business, [3]
        /// language array, [4] repeat list with at least two entries. A null item or a null script
        /// leaves the list unchanged. Index 1 is unboxed directly, so it must hold a DateTime.
        /// </summary>
        private void MasterScheduleEdited(System.Collections.ArrayList item)
        {
            ObservableCollection<ScheduleInfoView> scheduleInfos = this.MasterScheduleEventListUi._schedules;

            if (item != null)
            {
                ArrayList listItem = item;

                Script script = listItem[0] as Script;

                string offset = "00:00";

                DateTime dt = (DateTime)listItem[1];

                Business business = listItem[2] as Business;
                string[] langList = listItem[3] as string[];
                List<int> repeatInfo = listItem[4] as List<int>;

                ScheduleInfo scInfo;
                ScheduleInfoView newInfo;

                if (script != null)
                {
                    // The offset comes from the per-schedule list for the current title, or from
                    // the global setting if there is none. It stays "00:00" only on paths that
                    // never reach here.
                    var repairOffset = _scheduleData._scheduleOffsetList.FirstOrDefault((n) => n._name == MasterScheduleEventListUi.ScheduleTitle);

                    if (repairOffset != null)
                    {
                        offset = repairOffset._offset;
                    }
                    else
                    {
                        offset = Settings.Offset.Value;
                    }

                    //パターン
                    string key = business.Data.Where((data) => data.Key.IndexOf("time.") >= 0).FirstOrDefault().Key;
                    // When a "time." variable exists, repairBiz is a copy in which that value is
                    // turned from a DateTime into a long-time string, while business keeps the
                    // DateTime. Otherwise repairBiz is business itself.
                    Business repairBiz = new Business();

                    if (key != null)
                    {
                        repairBiz = business.DeepCopy();
                        repairBiz.Data.Remove(key);

                        repairBiz.Data.Add(key, ((DateTime)business.Data[key]).ToLongTimeString());
                    }
                    else
                    {
                        List<KeyValuePair<string, object>> numericDatas = business.Data.Where((data) => data.Key.IndexOf("numeric") >= 0).ToList();
                        if (numericDatas != null)
                        {
                            foreach (KeyValuePair<string, object> numeric in numericDatas)
                            {
                                //変数の使われている文字数を取得
                                string str = script.EnumDescendants().OfType<VariablePrompt>().Where((vp) => vp.Language == "ja").Select((vp) =>
                                {
                                    if (vp.Key == numeric.Key)
                                        return vp.Digit;
                                    return null;
                                }).FirstOrDefault((n) => (n != null));
                                // Only Japanese prompts are checked for a digit count. If no
                                // prompt with this key has one, the key keeps its plain name.
                                if (str != null)
                                {
                                    string val = str;
                                    //Scriptの表示文字数をKeyに付}
                                    if (business.Data.ContainsKey(numeric.Key))
                                    {
                                        // Renames the key inside business, for example "numeric1"
                                        // with digit "4" becomes "numeric1_4". FixedBusiness later
                                        // splits this back apart. The rename changes the caller's
                                        // Business object.
                                        object obj = business.Data[numeric.Key];
                                        business.Data.Remove(numeric.Key);
                                        business.Data[numeric.Key + "_" + val] = obj;
                                    }
                                }
                            }
                        }

                        repairBiz = business;
                    }

                    // When the first repeat value is 1, the second is forced to 0 in the caller's
                    // list before it goes into ScheduleInfo.
                    if (repeatInfo[0] == 1)
                    {
                        repeatInfo[1] = 0;
                    }
                    // The invariant culture keeps the 24-hour form regardless of the machine's
                    // locale. For example, 2:05 PM becomes "14:05:00".
                    string timingText = dt.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                    scInfo = new ScheduleInfo(offset, timingText, script, langList, script.Key, business, false, repeatInfo[0], repeatInfo[1], repairBiz);
                    scInfo.ScriptData = script;
                    scInfo.GuidableLangs = FormatLanguage(script, scInfo.LangList);
                    newInfo = new ScheduleInfoView(scInfo);

                    if (_changeScheduleEventData != null)
                    {
                        // The match is by reference, not by value. If the original was removed in
                        // the meantime, newInfo is dropped and nothing is added.
                        ScheduleInfoView targetEdit = scheduleInfos.FirstOrDefault((n) => (object)n == (object)this._changeScheduleEventData);
                        if (targetEdit != null)
                        {
                            scheduleInfos.Remove(targetEdit);
                            scheduleInfos.Add(newInfo);
                        }

                        // Cleared whether or not a match was found, so the next save adds rather
                        // than replaces.
                        _changeScheduleEventData = null;
                    }
                    else
                    {
                        scheduleInfos.Add(newInfo);
                    }
                    ObservableCollection<ScheduleInfoView> infoView = new ObservableCollection<ScheduleInfoView>();
                    // The whole list is sorted by analysed time and passed through
                    // CheckTimeOverlap before it is shown. The appended entry therefore lands in
                    // its time order.
                    ScheduleInfoView[] sorted = scheduleInfos.OrderBy(sc => sc.AnalysisTime).ToArray();

                    infoView = MasterScheduleEventListUi.CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(sorted));

                    MasterScheduleEventListUi.ViewSchedule(infoView, null);
                }
            }
        }

        void MasterScheduleEventEditUserControl_EditSaved(object sender, System.Collections.ArrayList e)
        {

            // The edit is merged first. The control is then hidden and its mode and schedule
            // reset, so a later open starts without the old master context.
            MasterScheduleEdited(e);
            _masterScheduleEventEditUserControl.Visibility = Visibility.Hidden;
            _masterScheduleEventEditUserControl.ModeStatus(null);
            _masterScheduleEventEditUserControl.SelectMasterScheduleValue(null);
            _editConfirmUserControl.Visibility = Visibility.Hidden;
            if (!ScheduleListUi.ScheduleONStatus)
            {
                _manualPlayUserControl.PlayNow.Visibility = Visibility.Collapsed;
            }
            this._host.ShowRegisterd(this, "Main", MasterScheduleEventListUi);
        }

        void MasterScheduleEventEditUserControl_Closed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // "master" tells the confirmation overlay that it returns to the edit control, as
                // opposed to the event-list close path.
                _editConfirmUserControl._mode = "master";

                // The edit control decides whether saving is allowed. If not, its own
                // AttentionMessage replaces the usual prompt, and the overlay is shown with saving
                // disabled.
                if (_masterScheduleEventEditUserControl._canSaveEditConfirm)
                {
                    _editConfirmUserControl._canSave = true;
                    _editConfirmUserControl.AttentionTextBlock.Text = "保存して戻る場合は「編集完了」ボタンを押してください";
                }
                else
                {
                    _editConfirmUserControl._canSave = false;
                    _editConfirmUserControl.AttentionTextBlock.Text = _masterScheduleEventEditUserControl.AttentionMessage;
                }

                this._host.ShowRegisterd(this, "Overlay", _editConfirmUserControl);
                _manualPlayUserControl.Visibility = Visibility.Collapsed;
            }));
        }
        #endregion

        void MasterScheduleEventListUi_ConfirmDelete(object sender, Action<object, RoutedEventArgs> e)
        {
            // The overlay keeps the list's delete action and runs it only if the user confirms.
            _masterEventDeleteConfirmUserControl._callback = e;
            this._host.ShowRegisterd(this, "Overlay", _masterEventDeleteConfirmUserControl);
        }
        #region マスタスケジュール名称取得 - change name
        /// <summary>
        /// Gives the selector a snapshot of the current names, taken when the overlay opens.
        /// </summary>
        private void SelectMasterSchedule()
        {
            //現在のマスタスケジュール名吸出し
            _masterScheduleSelectUserControl._names = _masterScheduleList.Keys.ToList();

            _masterScheduleSelectUserControl.SetScheduleNameList();
            this._host.ShowRegisterd(this, "Overlay", _masterScheduleSelectUserControl);
        }
        #endregion
        #endregion
        void ImportSelection()
        {
            this._host.ShowRegisterd(this, "Overlay", _importConfirmUserControl);
        }
        private void ScheduleNameEdit()
        {
            string[] scheduleNames = _masterScheduleList.Select((n) => n.Key).ToArray();
            // The host edits the names and calls SaveScheduleName with an old-name to new-name
            // map. A null map means nothing is changed.
            this._host.ScheduleNameEdit(scheduleNames, SaveScheduleName);
        }

        /// <summary>
        /// Renames schedules in the XML file first, and only after a successful save swaps in the
        /// renamed dictionary and offsets. A failed load or save shows a message and leaves the
        /// in-memory state as it was.
        /// </summary>
        private void SaveScheduleName(Dictionary<string, string> scheduleNameDic)
        {
            Dictionary<string, ObservableCollection<ScheduleInfo>> exportToXMLDatas = new Dictionary<string, ObservableCollection<ScheduleInfo>>();

            if (scheduleNameDic != null)
            {
                string path;
                XElement root;
                try
                {
                    path = GetScheduleFilePath(null);
                    root = XElement.Load(path);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "スケジュール名称保存失敗", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                foreach (KeyValuePair<string, string> dic in scheduleNameDic)
                {
                    // Matches the first "schedules" element whose name attribute equals the old
                    // name. A pair with no such element is left out of the rebuilt dictionary.
                    XElement xEle = root.Elements("schedules").Where((p) => ((string)p.Attribute("name")) == dic.Key).FirstOrDefault();

                    if (xEle != null)
                    {
                        if (dic.Key != dic.Value)
                        {
                            xEle.Attribute("name").Value = dic.Value;
                            // If the old name is missing from _masterScheduleList, FirstOrDefault
                            // gives a default pair, and a null collection is stored. Add throws if
                            // two pairs map to the same new name, and this loop is outside both
                            // try blocks.
                            exportToXMLDatas.Add(dic.Value, _masterScheduleList.Where((n) => n.Key == dic.Key).FirstOrDefault().Value);
                        }
                        else
                        {
                            exportToXMLDatas.Add(dic.Key, _masterScheduleList.Where((n) => n.Key == dic.Key).FirstOrDefault().Value);
                        }
                    }
                }

                try
                {
                    root.Save(path);
                    // Only schedules named in scheduleNameDic and present in the file survive the
                    // replacement.
                    this._masterScheduleList = exportToXMLDatas;
                    this.ApplyOffsetList(scheduleNameDic);

                    // If the operating schedule was renamed, its saved setting is moved to the new
                    // name. ScheduleListUi.ScheduleTitle itself is not changed here.
                    if (ScheduleListUi.ScheduleTitle != null && scheduleNameDic.Keys.Contains(ScheduleListUi.ScheduleTitle))
                    {
                        SaveSetting("OperationScheduleName", scheduleNameDic[ScheduleListUi.ScheduleTitle]);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "スケジュール名称保存失敗", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

        }
    }
}
