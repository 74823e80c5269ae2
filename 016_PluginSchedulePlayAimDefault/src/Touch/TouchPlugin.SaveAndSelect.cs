/*
 * Serializes the master schedules to an XML file, tracks the host's playback state, and responds
 * when a schedule item or a whole schedule is selected. It also loads the schedule scripts from
 * the host's script source. SaveMasterSchedule builds an "aim" document of named "schedules"
 * elements, each holding "schedule" lines with "variable" children, and writes it to the path from
 * GetScheduleFilePath. ScheduleSelectUserControl_ScheduleSelected first calls
 * RecalculationAnalysisTime, which replaces the chosen entry of _masterScheduleList with re-based,
 * sorted, overlap-checked lines, and only then copies that entry into _baseOperatingSchedule,
 * _copySchedule and _schedules. FetchScripts fills _scripts, which Host_NowPlayingChanged and
 * ScheduleListUi_SelectionChanged read later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using Timer = System.Threading.Timer;
using WM = System.Windows.Media;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class TouchPlugin : PluginBase, ITouchPlugin
    {
        /// <summary>
        ///     マスタースケジュールの保存
        /// </summary>
        /// <param name="scheduleList"></param>
        /// <param name="data">オフセット時間</param>
        private void SaveMasterSchedule(
            Dictionary<string, ObservableCollection<ScheduleInfoView>> scheduleList, AssembleScheduleFile data)
        {
            // The document gets a UTF-8 declaration, and every schedule is nested under a single
            // root "aim" element.
            var xDocument = new XDocument(new XDeclaration("1.0", "utf-8", null));
            var aimElement = new XElement(XName.Get("aim")); //親要素
            // When scheduleList is null, nothing is built or saved, and no completion message is
            // ever posted to the progress control.
            if (scheduleList != null)
            {
                // The first exception raised while building is kept and the loop stops. It is
                // rethrown inside the save block below, so a build failure and a save failure both
                // end in the same message box and status update.
                Exception buildError = null;
                foreach (var sc in scheduleList)
                {
                    try
                    {
                        var scheduleElement = new XElement(XName.Get("schedules"),""); //スケジュールのタグ
                        scheduleElement.SetAttributeValue(XName.Get("name"), sc.Key); //スケジュール名属性
                        // The offset is looked up by schedule name, and "00:00" is written when no
                        // entry matches.
                        var offset = data._scheduleOffsetList.Where(item => item._name == sc.Key).FirstOrDefault();
                        string offsetData = "00:00";
                        if (offset != null) { offsetData = offset._offset; }
                        scheduleElement.SetAttributeValue(XName.Get("offset"), offsetData); //オフセット属性
                        foreach (var line in sc.Value)
                        {
                            var scheduleDataLineElement = new XElement(XName.Get("schedule"), ""); //タグ
                            // ToLongTimeString formats the start time with the current culture's
                            // long time pattern.
                            scheduleDataLineElement.SetAttributeValue(XName.Get("time"),
                                line.StartDate.ToLongTimeString()); //開始時間属性
                            scheduleDataLineElement.SetAttributeValue(XName.Get("scriptkey"), line.Key); //スクリプトキー属性.
                            // The title is the third underscore-separated part of the script key.
                            // "A_B_C" gives "C", "A_B_C_D" also gives "C", and "A_B" has fewer
                            // than three parts, so the title is an empty string.
                            string[] keys = new string[3];
                            if (line.Key.Split('_').Count() < 3)
                            {
                                keys[2] = "";
                            }
                            else
                            {
                                keys = line.Key.Split('_');
                            }

                            scheduleDataLineElement.SetAttributeValue(XName.Get("title"), keys[2]); //スクリプト名属性
                            scheduleDataLineElement.SetAttributeValue(XName.Get("langs"), line.Lang); //「LangList」属性
                            scheduleDataLineElement.SetAttributeValue(XName.Get("repeat"), line.Repeat); //繰り返しの有無属性
                            scheduleDataLineElement.SetAttributeValue(XName.Get("interval"), line.TimeSpan);
                            if (line.FixedBusiness != null)
                            {
                                // Each FixedBusiness entry becomes a "variable" element whose text
                                // is the entry's value.
                                for (var j = 0; j < line.FixedBusiness.Data.Count; j++)
                                {
                                    var Value = line.FixedBusiness.Data.ElementAt(j).Value;
                                    var name = line.FixedBusiness.Data.ElementAt(j).Key;
                                    // Names containing "数値" are split at '_', with the first part
                                    // stored as "key" and the second as "digit". For example,
                                    // "数値1_3" gives key "数値1" and digit "3". Such a name without
                                    // an underscore produces no element at all.
                                    if (name.Contains("数値"))
                                    {
                                        var splitkey = name.Split('_');
                                        if (splitkey.Count() >= 2)
                                        {
                                            XElement variableElement = new XElement("variable", Value); //タグ設定
                                            variableElement.SetAttributeValue(XName.Get("key"), splitkey[0]); //属性設定
                                            variableElement.SetAttributeValue(XName.Get("digit"), splitkey[1]); //属性設定
                                            scheduleDataLineElement.Add(variableElement);
                                        }
                                    }
                                    else
                                    {
                                        XElement variableElement = new XElement("variable", Value); //タグ設定
                                        variableElement.SetAttributeValue(XName.Get("key"), name); //属性設定
                                        scheduleDataLineElement.Add(variableElement);
                                    }
                                }
                            }

                            scheduleElement.Add(scheduleDataLineElement);
                        }

                        aimElement.Add(scheduleElement);
                    }
                    catch (Exception ex)
                    {
                        buildError = ex;
                        break;
                    }
                }

                // The root is attached even after a build error, but the rethrow below stops the
                // save.
                xDocument.Add(aimElement);
                try
                {
                    if (buildError != null) throw buildError;
                    // A non-empty argument is passed, so the file always goes to schedule.xml
                    // directly in the schedule folder.
                    var path = GetScheduleFilePath("SaveMasterSchedule");
                    xDocument.Save(path);
                    // BeginInvoke posts the status update to the UI thread without waiting for it.
                    // ImportFinish receives true on both the success path and the failure path.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _importingprogressUserControl.ImportStatusMessage.Text = "インポート完了。再起動が必要です。\r\n　アプリケーションを終了します。";
                        _importingprogressUserControl.ImportFinish(true);
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }
                catch (Exception ex)
                {
                    // DefaultDesktopOnly makes the WinForms message box appear on the active
                    // desktop.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "マスタースケジュール保存失敗",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                        System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _importingprogressUserControl.ImportStatusMessage.Text = "　　　 インポート失敗\r\nアプリケーションを終了します。";
                        _importingprogressUserControl.ImportFinish(true);
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }
            }
        }

        private string GetScheduleFilePath(string pathFrom)
        {
            string filepath;
            // When schedule.xml is absent from the schedule folder, the path falls back to the
            // "primary" subfolder.
            if (Directory.GetFiles(Constz.Folder.Schedule, "schedule.xml").Count() == 0)
            {
                filepath = Path.Combine(Path.Combine(Constz.Folder.Schedule, "primary"), "schedule.xml");
            }
            else
            {
                filepath = Path.Combine(Constz.Folder.Schedule, "schedule.xml");
            }

            // Any non-empty pathFrom overrides that choice and returns the root schedule.xml. Only
            // a null or empty argument can yield the "primary" path.
            if (!string.IsNullOrEmpty(pathFrom))
            {
                filepath = Path.Combine(Constz.Folder.Schedule, "schedule.xml");
            }
            return filepath;
        }

        private void ImportErrorLog(string param, AssembleScheduleFile.ScheduleData sc, string scheduleName)
        {
            // Logs at Warning level that a variable part named in an imported schedule line is
            // absent from its script.
            Log.WriteEntry("[初期値不正]",
                $"スケジュール名[{scheduleName}]：放送開始時刻{sc._time}{Environment.NewLine}可変部[{param}]はスクリプト「{sc._scriptkey}」に存在しません。",LogLevel.Warning);
        }

        private void TransmissionPlayStatus(bool status)
        {
            // Listeners get the new state with a null sender before the host's schedule mode is
            // updated.
            PlayStatusChaged?.Invoke(null, status);
            _host.ScheduleModeIsEnabledChange(status);
        }

        private void Host_NowPlayingChanged(object sender, NowPlayingEventArgs e)
        {
            // Until scripts are loaded, playback changes are ignored entirely, and neither the
            // status event nor the UI is notified.
            if (_scripts == null) { return; }
            if (_scripts.Count == 0) { return; }
            // Playback counts as active only when line index 0 is among the lines now playing.
            _isNowPlaying = e.LineIndexes.Contains(0);
            TransmissionPlayStatus(_isNowPlaying);

            if (ScheduleListUi != null) ScheduleListUi.PlayStatusChanged(_isNowPlaying);

            if (_isNowPlaying)
            {
                var current = _host.GetCurrent(0);
                ScriptPlayInfo info = null;
                if (current != null) info = current[0];
                if (info == null) { return; }
                if (info.Business == null) { return; }
                var biz = info.Business;
                if (biz.Key != Constz.BUSINESSES_KEY) return;
                // These writes change the Data dictionary of the business object held by the
                // current play info, which is then handed to the list UI.
                biz.Data["Naiyou"] = info.FixedScript.ToString();
                var Lang = string.Empty;
                // Lang stays empty when no loaded script has the playing script's key. When
                // several match, the last match wins.
                foreach (var script in _scripts)
                {
                    if (script.Key == info.FixedScript.Key)
                    {
                        Lang = FormatLanguage(script);
                    }
                }

                biz.Data["GuidableLangs"] = Lang;
                biz.Data["PlayGuid"] = info.SourceGuid;
                // Invoke runs synchronously, so this handler waits until the UI thread has applied
                // the play-start info.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ScheduleListUi.SetPlayStartInfo(biz);
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ScheduleListUi.SetPlayFinishedInfo();
                }));
            }
        }

        /// <summary>
        ///     選択されているスケジュールの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleListUi_SelectionChanged(object sender, ScheduleInfoView e)
        {
            // displayscriptdata stays null unless a loaded script with the selected key is found
            // in the branch below.
            Script displayscriptdata = null;
            //デバッグフラグが有効な場合のみの処理
            if (Settings.DebugFlag.Value == "ON" && e != null && e.ScriptData != null)
            {
                // The script copy is made only when no Japanese VariablePrompt in the selected
                // item's script has a key containing "numeric".
                if (
                    !e.ScriptData.EnumDescendants()
                        .OfType<VariablePrompt>()
                        .Where(vp => vp.Language == "ja")
                        .Any(n => n.Key.Contains("numeric")))
                {
                    foreach (var script in _scripts)
                    {
                        if (e.Key == script.Key)
                        {
                            // The deep copy is taken before SetItemsTree fills the
                            // primary-language trees of the script held in _scripts with the
                            // item's business data.
                            displayscriptdata = script.DeepCopy(); //ポインタチェンジ
                            foreach (var tree in script.EnumFilterByPrimaryLanguage())
                            {
                                SetItemsTree(tree, e.BusinessData);
                            }
                        }
                    }
                }

                //　手動放送ユーザーコントロールから呼ばれた時はhost.ShowPlayManagerを呼び出せないので
                //　ScheduleListUi.PlayMangerHolderは実質手動放送のPlayMangerHolder。スケジュールのアイテムが選択された時はホスケのPlayMangerHolder
                _host.ShowPlayManager(new[] { displayscriptdata }, e.BusinessData, Guid.Empty,
                    ScheduleListUi.PlayManagerHolder, ChangedCallback);
            }
        }

        /// <summary>
        /// Multi-play mode is turned off while the schedule list is visible and back on when it is
        /// hidden, so the value passed is simply the inverse of e.
        /// </summary>
        private void ScheduleListUi_IsVisibleChanged(object sender, bool e)
        {
            // 一度に複数の放送を行わないように、抑制する
            // ホスケのモードが切り替わると記録し、ホスケのモードが終了すれば戻す
            bool callFlag;
            if (e == true)
            {
                callFlag = false;
            }
            else
            {
                callFlag = true;
            }
            _host.ChangeMultiPlayMode(callFlag);
        }

        public void ScheduleSelectUserControl_ScheduleSelected(object sender, string e)
        {
            // LoadingSchedule is cleared again only at the end of the UI update posted below.
            ScheduleListUi.LoadingSchedule = true;
            if (_masterScheduleList.ContainsKey(e))
            {
                // Uses the offset stored for this name. If none is found, the global setting is
                // used.
                var repairOffset = _scheduleData._scheduleOffsetList.FirstOrDefault(n => n._name == e);
                _nowOperationOffset = repairOffset != null ? repairOffset._offset : Settings.Offset.Value;
                // DateTime.Parse throws on an offset string it cannot read.
                _scheduleEventEditUserControl._offset = DateTime.Parse(_nowOperationOffset);
                // This must run before _masterScheduleList[e] is read, because it replaces that
                // entry with the re-based and overlap-checked list.
                RecalculationAnalysisTime(e, _nowOperationOffset);
                var schedule = _masterScheduleList[e];
                // The base copy stays untouched as the reference, while a second copy becomes the
                // working list that _schedules points to.
                _baseOperatingSchedule = schedule.DeepCopy();
                _copySchedule = _baseOperatingSchedule.DeepCopy();
                _schedules = _copySchedule;
                copySchedule(_baseOperatingSchedule);
                // リスト編集画面取得後処理
                ScheduleListUi._nowOffsetTime = DateTime.Parse(_nowOperationOffset);
                DateTime operationTime;
                DateTime offsetTime;
                try
                {
                    // If reading _operationTime.Value throws, the current time is used instead.
                    operationTime = _operationTime.Value;
                }
                catch
                {
                    operationTime = DateTime.Now;
                }
                // _lastCheckTime is recomputed only when the offset parses. Otherwise it keeps its
                // previous value.
                if (DateTime.TryParse(_nowOperationOffset, out offsetTime))
                {
                    _lastCheckTime = SearchOffset(operationTime, offsetTime.Hour, offsetTime.Minute);
                }

                // SetSchedules takes the list by ref, so _schedules may refer to a different
                // collection afterwards.
                SetSchedules(ref _schedules);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // In master-edit mode, the title and status are left as they are, but the list
                    // is still redrawn.
                    if (ScheduleListUi?.ScheduleStatus != ScheduleListUi.MASTEREDIT)
                    {
                        ScheduleListUi.ScheduleTitle = e;
                        if (ScheduleListUi.ScheduleONStatus)
                        {
                            ScheduleListUi.ScheduleStatus = ScheduleListUi.OPERATING;
                        }
                        else
                        {
                            ScheduleListUi.ScheduleStatus = ScheduleListUi.OPERATION_STOPPED;
                        }
                    }
                    ScheduleListUi.ViewSchedule(_schedules, SetScheduleData);
                    _manualPlayUserControl.nowSelectedText.Text = string.Empty;
                    ScheduleListUi.LoadingSchedule = false;

                    // The selected schedule name is saved to the settings only after the view has
                    // been updated on the UI thread.
                    SaveSetting("OperationScheduleName", e);
                }));
                // When nothing is playing, the host is told that schedule mode is off.
                if (_isNowPlaying == false)
                {
                    _host.ScheduleModeIsEnabledChange(_isNowPlaying);
                }
            }
        }

        /// <summary>
        ///     解析時刻の再計算をする
        ///     AIM-2.1-(008.1)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offst"></param>
        private void RecalculationAnalysisTime(string name, string offst)
        {
            //現在選択されているスケジュールをマスタからの情報をリストアップして更新する
            var kvp = _masterScheduleList.FirstOrDefault((n) => n.Key == name);
            var offset = Settings.Offset.Value;
            // When offst is null, the global offset setting is used.
            if (offst != null)
            {
                offset = offst;
            }

            var items = new List<ScheduleInfo>(kvp.Value);
            var tempCollection = new ObservableCollection<ScheduleInfoView>();
            foreach (var item in items)
            {
                var cancel = false;
                if (item.IsEventCancel) { cancel = true; }
                // Each start time is re-based on the offset via its "HH:mm" text, so any
                // seconds are dropped. The list is then ordered by AnalysisTime.
                var infoview = new ScheduleInfoView(new ScheduleInfo(offset, item.StartDate.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture), item.ScriptData, item.LangList, item.Key, item.BusinessData, cancel, item.Repeat, item.TimeSpan, item.FixedBusiness));

                tempCollection.Add(infoview);
            }
            // The lines are ordered by ascending AnalysisTime before the overlap check sees them.
            var sortedCollection = tempCollection.OrderBy(item => item.AnalysisTime);
            if (_masterScheduleList.ContainsKey(kvp.Key))
            {
                _masterScheduleList.Remove(kvp.Key);
                // The overlap-checked views are converted back to ScheduleInfo and stored under
                // the same key, replacing the old list.
                var scheduledata = ScheduleListUi.CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(sortedCollection));
                var listdata = new ObservableCollection<ScheduleInfo>();
                foreach (var data in scheduledata)
                {
                    listdata.Add(data.ToScheduleInfo(data));
                }
                _masterScheduleList[kvp.Key] = listdata;
            }
        }


        /// <summary>
        ///     スケジュール用スクリプト（キーが「場所_分類_題名」のもの）をホストのスクリプトソースから取得する
        /// </summary>
        private void FetchScripts()
        {
            var source = _host.ScriptSource;
            // Only keys with at least three underscore-separated parts qualify.
            // "Hall_News_Morning" passes, while "Hall_News" is dropped.
            var keys = source.GetList().Select(script => script.Key).Where(key => key != null && key.Split('_').Length >= 3).ToList();
            var scripts = new List<Script>();
            var reason = new StringBuilder();
            if (!GetScripts(source, keys, scripts, ref reason))
            {
                // On failure, _scripts, the button titles and the category grouping keep their
                // earlier values.
                Log.WriteEntry("FetchScripts", reason.ToString(), LogLevel.Warning);
                return;
            }
            _scripts = scripts;
            // The second key part gives the categories, with duplicates removed. "A_News_X" and
            // "B_News_Y" yield just "News".
            _buttontitles = scripts.Select(script => script.Key.Split('_')[1]).Distinct().ToArray();
            // プレイマネージャーが自動放送アプリ（GETBUTTONTITLES）へ渡すカテゴリ
            _host.SetScriptButtonKeys(_buttontitles);
            // A fresh dictionary is created before grouping, so categories from an earlier load do
            // not carry over.
            _categoryGroupingScriptList = new Dictionary<string, List<Script>>();
            CreateCategroyGroupingList(scripts.Select(script => new KeyValuePair<string, Script>(script.Key, script)).ToList());
        }

        /// <summary>
        ///     スクリプトを読み込む処理
        /// </summary>
        private bool GetScripts(IScriptSource source, List<string> keys, List<Script> scripts, ref StringBuilder reason)
        {
            var result = false;
            // With no keys, the reason points at the ".setting" file that sits next to the plugin
            // assembly.
            if (keys.Count == 0)
            {
                reason.Clear();
                reason.Append("設定ファイルがない／定義が存在しない／定義に値がありません。" + Environment.NewLine + Environment.NewLine);
                reason.Append("以下のファイルもしくは設定「ScriptKeys」を確認ください" + Environment.NewLine);
                reason.Append(Path.ChangeExtension(AssemblyInfo.FileName, ".setting"));
                return false;
            }
            // The list returned here is discarded.
            source.GetList();
            foreach (var scriptkey in keys)
            {
                // Keys that the source does not contain are skipped without a message. The method
                // fails only when none of the keys could be loaded.
                if (source.ContainsKey(scriptkey))
                {
                    scripts.Add(source.Get(scriptkey));
                }
            }
            if (scripts.Count == 0)
            {
                reason.Clear();
                reason.Append("スケジュール用のスクリプトファイルが見つかりません。プラグインを終了します");
                return false;
            }
            else
            {
                result = true;
            }
            return result;
        }

    }
}
