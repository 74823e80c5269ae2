/*
 * Resolves the variables and conditions in script trees against Business data, formats a script's
 * languages into a label, and runs the schedule's daily rollover and operation on/off switching
 * for the touch plugin. ChangedCallback resolves every script with the two-argument SetItemsTree
 * and pushes the result to ScheduleListUi on the UI thread. The three-argument overload also looks
 * up default values through _playManagerHost, using GetRawDefaultValues. ClearSchedule and
 * ChangeLastCheckTime both move _lastCheckTime: ClearSchedule swaps in the _copySchedule that
 * copySchedule prepared in the background, then starts the next copy. Most ITouchPlugin members
 * here are empty or return fixed values.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Runtime.InteropServices;
using System.Media;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Logs;
using IXTERIX.Scripting;
using IXTERIX.Plugin;
using IXTERIX.Extensions;
using IXTERIX.Net;
using IXTERIX.Scheduling;
using IXTERIX.Extensions.Xml;


namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class TouchPlugin: PluginBase, ITouchPlugin
    {
        #region Private Methods

        /// <summary>
        /// 放送文字列の書式化処理
        /// </summary>
        /// <param name="sc">放送文字列</param>
        /// <param name="langs">言語</param>
        /// <returns>書式化された放送文字列</returns>
        private string FormatLanguage(Script sc, string[] langs)
        {
            // scLangs gathers the script's distinct, non-empty languages; langTypeStr gathers
            // display labels in the order given by langs.
            List<string> scLangs = new List<string>();
            List<string> langTypeStr = new List<string>();

            if (sc != null)
            {
                // A script with no languages returns an empty string at once; a null script skips
                // everything and also yields an empty string, from joining the empty list.
                if (sc.GetLanguages().Count() == 0)
                {
                    return string.Empty;
                }
                //放送文字列の言語リストを作る。
                foreach (String lang in sc.GetLanguages())
                {
                    if (!string.IsNullOrEmpty(lang))
                    {
                        if (!scLangs.Contains(lang))
                        {
                            scLangs.Add(lang);
                        }
                    }
                }
                //文字列の言語と言語リストを比較して言語があれば自動放送表に表示する。
                if (langs != null)
                {
                    foreach (String lang in langs)
                    {
                        // Output follows the order of langs, not the script's order, and repeated
                        // entries in langs give repeated labels. For example, langs {"ja","en"}
                        // against a script holding en and ja gives the ja label, then "/", then
                        // the en label. Each matched language must be a key of _langlist for the
                        // lookup to succeed.
                        if (scLangs.Contains(lang))
                        {
                            langTypeStr.Add(_langlist[lang]);
                        }
                    }
                }
            }
            return string.Join("/", langTypeStr);
        }

        /// <summary>
        /// 放送文字列が持つ言語を設定の言語順で書式化する
        /// </summary>
        private string FormatLanguage(Script sc)
        {
            // Uses the key order of _langlist as the language order, so every matched language has
            // a label.
            return FormatLanguage(sc, _langlist.Keys.ToArray());
        }

        /// <summary>
        /// ツリーの変数型を文字列型と日付型で処理する
        /// </summary>
        /// <param name="item">放送文字列</param>
        /// <param name="biz">自動放送データ</param>
        private void SetItemsTree(TreeBase item, Business biz)
        {
            // Passes four delegates to the tree. Conditions report the opposite flag that
            // _host.ApplyCondition sets. Prompt and TTS items are ignored. Variables are handed to
            // _host.ConvertVariable with no default-value lookup.
            item.SetItemsTree(cond =>
            {
                bool opposite = false;
                _host.ApplyCondition(biz, cond, out opposite);
                return opposite;
            },
            prom => { },
            tts => { },
            varp =>
            {
                _host.ConvertVariable(biz, varp);
            }
            );
        }

        /// <summary>
        /// 自動放送データと書き換え文字列を比較して全てのツリーを置き換える
        /// </summary>
        /// <param name="item">放送文字列</param>
        /// <param name="biz">自動放送データ</param>
        /// <param name="others">書き換え文字列リスト</param>
        private void SetItemsTree(TreeBase item, Business biz, IEnumerable<VariablePrompt> others)
        {
            // Conditions are handled as in the two-argument overload, but variables branch on
            // their hint: "time", "numeric", and any other hint, which takes the string
            // default-lookup path.
            item.SetItemsTree(cond =>
            {
                bool opposite = false;
                _host.ApplyCondition(biz, cond, out opposite);
                return opposite;
            },
            prom => { },
            tts => { },
            varp =>
            {
                string vKey = varp.Key;
                if (varp.Hint != null)
                {
                    //放送準備のツリーのキーが日付型のとき日付型に変換する
                    //放送ファイル管理に条件がない場合に日付型を文字列に置き換える
                    if (varp.Hint.ToLower() == "time")
                    {
                        // Is true when biz.Data lacks the key or holds null there, meaning a time
                        // value must be seeded; an existing value is left untouched.
                        bool containsKey = ((!biz.Data.ContainsKey(vKey)) ? true : (bool)(biz.Data[vKey] == null));
                        if (containsKey)
                        {
                            // Midnight is the fallback when nothing below parses.
                            var time = new System.DateTime(1, 1, 1, 0, 0, 0);
                            if (varp.Text != null && varp.Text.Length > 0)
                            {
                                try
                                {
                                    // 放送文字列をDateTime型に変換する
                                    string[] datearr = varp.Text.Split(':');
                                    // Convert.ToInt32 throws on non-numbers, a missing colon
                                    // throws on the index, and hours or minutes out of range throw
                                    // in DateTime; all of these are swallowed and time keeps its
                                    // value.
                                    time = new DateTime(1, 1, 1, Convert.ToInt32(datearr[0]), Convert.ToInt32(datearr[1]), 0);
                                }
                                catch (Exception)
                                {
                                    // 文字列のままでよければパース等は不要
                                }
                            }
                            int hour = 0;
                            int min = 0;
                            // The initial value is used only when the text is null or empty.
                            if (varp.InitValue != null && (varp.Text == null || varp.Text.Length < 1))
                            {
                                // 初期値が日付型としてパースできる場合
                                string[] datearr = varp.InitValue.Split(':');
                                // The InitValue is read as "H:M". For example, "7:05" gives 07:05,
                                // and fields after the second one are ignored. Values outside 0–23
                                // or 0–59 leave time unchanged.
                                if (datearr.Length >= 2 && int.TryParse(datearr[0], out hour) &&
                                    int.TryParse(datearr[1], out min) && hour >= 0 && hour <= 23 && min >= 0 && min <= 59)
                                {
                                    time = new DateTime(1, 1, 1, hour, min, 0);
                                }
                            }
                            else if (varp.Text != null)
                            {
                                // 放送文字列を日付型としてパースできる場合
                                string[] datearr = varp.Text.Split(':');
                                // The text is parsed again with range checks, so a value like
                                // "25:00" keeps the midnight fallback instead of throwing.
                                if (datearr.Length >= 2 && int.TryParse(datearr[0], out hour) &&
                                    int.TryParse(datearr[1], out min) && hour >= 0 && hour <= 23 && min >= 0 && min <= 59)
                                {
                                    time = new DateTime(1, 1, 1, hour, min, 0);
                                }
                            }
                            biz.Data[vKey] = time;
                        }

                        // Host conversion runs whether or not a value was seeded, so it can
                        // overwrite the seeded time.
                        _host.ConvertVariable(biz, varp);
                        // Is true when the key is missing or holds a non-null value; the lines
                        // below then read Hour and Minute from the stored value.
                        var isContainsKey = ((!biz.Data.ContainsKey(vKey)) ? true : (bool)(biz.Data[vKey] != null));

                        if (isContainsKey)
                        {
                            int hour = biz.Data[vKey].Hour;
                            int minute = biz.Data[vKey].Minute;

                            // No zero padding is applied: 07:05 becomes "7:5".
                            varp.Text = string.Format("{0}:{1}", hour, minute);
                        }
                        // Returning here keeps time variables off the numeric and string paths.
                        return;
                    }
                    if (varp.Hint.ToLower() == "numeric")
                    {
                        //varp.InitValueを数値型として検索
                        _host.ConvertVariable(biz, varp);
                        //放送文字列の文字が空の場合、デフォルトで0を代入
                        if (varp.Text == null || varp.Text.Length < 1)
                        {
                            // Empty text defaults to "0" after host conversion.
                            varp.Text = "0";
                        }

                        //桁数の指定がないとき
                        if (string.IsNullOrEmpty(varp.Digit))
                        {
                            // A missing digit count defaults to "3" and is written back to the
                            // prompt.
                            varp.Digit = "3";
                        }

                        if (varp.InitValue != null || varp.RealText != varp.Text)
                        {
                            int digit = 3;
                            int initialValue = 0;
                            // A failed TryParse sets the value to 0. A digit of 0 is then reset to
                            // 3 by the range check, and an initialValue of 0 disables the override
                            // below.
                            int.TryParse(varp.Digit, out digit);
                            int.TryParse(varp.InitValue, out initialValue);
                            // Only digit counts from 1 to 4 are accepted; anything else falls back
                            // to 3.
                            if (digit < 1 || digit > 4)
                            {
                                digit = 3;
                            }

                            // 初期値入力枠に入力した桁数と初期値が桁数の指定の内に抑まれる場合に、
                            // 検索した初期値の代わりに手入力した初期値が取得
                            if (string.IsNullOrEmpty(varp.RealText) && initialValue > 0 && initialValue.ToString().Length <= digit)
                            {
                                // For example, InitValue "12" with Digit "3" and an empty RealText
                                // sets the text to "12". InitValue "12345" is ignored, because its
                                // five characters exceed three digits.
                                varp.Text = initialValue.ToString();
                            }
                        }

                        // Numeric results are stored in biz.Data as strings.
                        biz.Data[vKey] = varp.Text;
                        return;
                    }
                   
                    //dbにあるデフォルト値を文字列　string で検索する場合
                    {
                        _host.ConvertVariable(biz, varp);

                        // The query uses key and hint, plus up to two pairs taken from
                        // QueryCondition split on single spaces. "line A dir up" adds line=A and
                        // dir=up; a lone third token, or any token past the fourth, is ignored.
                        var cond = new Dictionary<string, string>();
                        cond["key"] = varp.Key;
                        cond["hint"] = varp.Hint;
                                   
                        if (varp.QueryCondition != null)
                        {
                            var keyvalue = varp.QueryCondition.Split(' ');
                            if (keyvalue.Length >= 2)
                            {
                                cond[keyvalue[0]] = keyvalue[1];
                                if (keyvalue.Length >= 4)
                                {
                                    cond[keyvalue[2]] = keyvalue[3];
                                }
                            }
                        }

                        var dict = new Dictionary<string, string>()
                        {
                            { "digit", varp.Digit },
                            { "initvalue", varp.InitValue }
                        };
                        // digit and initvalue are added to the query only when they are non-null.
                        foreach (var pair in dict)
                        {
                            if (pair.Value != null)
                            {
                                cond[pair.Key] = pair.Value;
                            }
                        }

                        // Empty text takes the top-priority default. Otherwise, text that differs
                        // from RealText, or a null ParamKey, triggers a fresh lookup matched to
                        // the current text.
                        if (varp.Text == null || varp.Text.Length < 1)
                        {
                            // An empty ParamKey skips the lookup and leaves the text empty; a null
                            // ParamKey is not "" and proceeds.
                            if (varp.ParamKey != "")
                            {
                                // 現在優先されている初期値の書き換え文字列を取得
                                KeyValuePair<string, string> topPriorityVariable = new KeyValuePair<string, string>("", "");
                                // The Business built from the Japanese prompts in others is
                                // queried with cond. The returned pair's Key becomes the param key
                                // and its Value the text.
                                topPriorityVariable = _playManagerHost.QueryDefaultVariable(GetRawDefaultValues(_playManagerHost, others), cond);
                                varp.Text = topPriorityVariable.Value;

                                // 書き換え文字列のparamKeyを代入する
                                foreach (var other in others)
                                {
                                    // Each prompt in others with the same key and hint receives
                                    // the chosen param key, so the same list is both the lookup
                                    // source and the target of the write-back.
                                    if ((other != null) && other.Key != null && other.Hint != null && other.Key == vKey &&
                                        other.Hint == cond["hint"])
                                    {
                                        other.ParamKey = topPriorityVariable.Key;
                                    }
                                }
                            }
                        }
                        else if (varp.Text != varp.RealText && varp.RealText != null || varp.ParamKey == null)
                        {
                            // 放送する書き換え文字列と初期値の書き換え文字列の照合を行っていない場合

                            // 現在の放送する書き換え文字列を取得、それと最も近い初期値を取得する
                            KeyValuePair<string, string> variable = new KeyValuePair<string, string>("", "");
                            // Overrides any initvalue taken from the prompt, so it does not narrow
                            // this lookup.
                            cond["initvalue"] = "";
                            variable = _playManagerHost.QueryDefaultVariable(GetRawDefaultValues(_playManagerHost, others), cond);

                            // An empty lookup result keeps the current text. RealText is synced
                            // either way, so an unchanged text skips this branch next time unless
                            // ParamKey is null.
                            if (!string.IsNullOrEmpty(variable.Value))
                            {
                                varp.Text = variable.Value;
                            }
                            // 新しく照合された書き換え文字列を代入する
                            varp.RealText = varp.Text;

                            // 取得したparamKeyを格納
                            foreach (var other in others)
                            {
                                if ((other != null) && other.Key != null && other.Hint != null && other.Key == vKey &&
                                    other.Hint == cond["hint"])
                                {
                                    other.ParamKey = variable.Key;
                                }
                            }
                        }

                        // The string path stores the final text, which may still be empty, under
                        // the variable key.
                        biz.Data[vKey] = varp.Text;
                    }
                }
            }
            );
        }

        /// <summary>
        /// DBから読み込んだ書き換え文字列をハッシュテーブルに収納する
        /// </summary>
        /// <param name="host">DB</param>
        /// <param name="vprompts">書き換え文字列</param>
        /// <returns>書き換え文字列のビジネスオブジェクト</returns>
        private static Business GetRawDefaultValues(IPlayManagerClientHost host, IEnumerable<VariablePrompt> vprompts)
        {
            // Only prompts in "ja" are queried. Each query receives the Business filled so far, so
            // earlier prompts' values can affect later lookups, and duplicate keys keep the last
            // value.
            Business biz = new Business();
            biz.Key = "Traffic";
            foreach (var vp in vprompts.Where(vp => vp.Language == "ja"))
            {
                var cond = new Dictionary<string, string>();
                cond["key"] = vp.Key;
                cond["hint"] = vp.Hint;
                if (vp.InitValue != null)
                {
                    cond["initvalue"] = vp.InitValue;
                }
                KeyValuePair<string, string> variable = new KeyValuePair<string, string>("", "");
                variable = host.QueryDefaultVariable(biz, cond);
                biz.Data[vp.Key] = variable.Value;
            }
            return biz;
        }

        /// <summary>
        /// 放送プレイマネージャーへ自動放送データを受け渡す処理
        /// 放送文字列と自動放送データを比較制御し、一致するときにツリー及び書き換え文字列を置き換える
        /// </summary>
        private void ChangedCallback(Business biz)
        {

            Script script = _scripts[0];
            //放送文字列の条件または書き換え文字列と自動放送データを比較して値を書き換える
            foreach (Script sc in _scripts)
            {
                // Only items chosen by the primary-language filter are resolved, using the
                // overload without default lookup.
                foreach (var item in sc.EnumFilterByPrimaryLanguage())
                {
                    SetItemsTree(item, biz);
                }
            }
            // Naiyou receives the first script's text after all scripts were resolved, so _scripts
            // must hold at least one script.
            biz.Data["Naiyou"] = _scripts[0].ToString();

            // Invoke runs synchronously on the UI thread, so the caller waits until the schedule
            // list has handled the change.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ScheduleListUi.ChangedCallback(biz);
            });
        }
        private void ScheduleStop()
        {
            _host.ScheduleStop();
        }
        private void CreateCategroyGroupingList(List<KeyValuePair<string, Script>> scripts)
        {

            // Each button title becomes a token such as "_A_", and scripts whose key contains that
            // token form its group. A script can fall into several groups, and each group's list
            // is replaced on every call.
            foreach (var category in _buttontitles.Select(obj => string.Format("_{0}_", obj)))
            {
                _categoryGroupingScriptList[category] = scripts.Select(obj => obj.Value).Where(script => script.Key.Contains(category)).ToList();
            }
        }
        private void ClearSchedule()
        {
            DateTime now = ScheduleListUi._nowOffsetTime.Value;
            DateTime parseTime = ScheduleListUi._parseTime;

            // Compares now, as whole seconds since DateTime.MinValue, with the negated fade-out
            // time.
            if (now.Ticks / TimeSpan.TicksPerSecond >= Convert.ToInt64(0 - Settings.AutoFadeOutTime))
            {
                var parseT = parseTime.TimeOfDay;
                // Both times are cut to whole seconds so that they can be compared by exact
                // equality.
                var parseTel = new TimeSpan(parseT.Hours, parseT.Minutes, parseT.Seconds);

                var playingT = now.AddSeconds(Settings.AutoFadeOutTime).TimeOfDay;
                var playingTel = new TimeSpan(playingT.Hours, playingT.Minutes, playingT.Seconds);

                // Stops while playing when parseTime's clock equals now plus the fade-out. With a
                // fade of 5 s, now at 08:59:55 and parseTime at 09:00:00 match.
                if (parseTel == playingTel && _isNowPlaying) 
                {
                    ScheduleStop();
                }
            }
            if (TimeDifferenceCalc(parseTime, _lastCheckTime) && _baseOperatingSchedule != null) //the 24o'clock processing
            {
                // Moves _lastCheckTime to the latest moment at or before parseTime whose clock
                // shows now's hour and minute.
                _lastCheckTime = SearchOffset(parseTime, now.Hour, now.Minute);
                IXTERIX.Logs.Log.WriteEntry("ClearSchedule", string.Format("ClearSchedule:_lastCheckTime={0}", _lastCheckTime));
                // The copy prepared earlier becomes the live schedule and is adjusted by
                // SetSchedules. A new deep copy of the base schedule is then started for the next
                // rollover before the list is redrawn.
                _schedules = _copySchedule;
                SetSchedules(ref _schedules);
                copySchedule(_baseOperatingSchedule);

                ScheduleListUi.ViewSchedule(_schedules, SetScheduleData);
            }
        }
        private bool TimeDifferenceCalc(DateTime parseTime, DateTime lastCheckTime)
        {
            // Measures from ScheduleListUi._parseTime and is true once more than 86399 seconds,
            // one day less a second, have passed since lastCheckTime.
            if ((ScheduleListUi._parseTime - lastCheckTime).TotalSeconds > 86399) //it's almost 24 hours.
                return true;
            return false;
        }
        private DateTime SearchOffset(DateTime parseTime, int hh, int mm)
        {
            DateTime dt = new DateTime(parseTime.Ticks);
            var pT = parseTime.Hour * 3600 + parseTime.Minute * 60 + parseTime.Second;
            var cT = hh * 3600 + mm * 60;
            // Adding 86400 keeps the value non-negative. For parseTime 00:00:30 with hh=23 and
            // mm=59: pT=30, cT=86340, sa=90, so the result is 23:59:00 on the previous day. Equal
            // clocks give sa=0.
            int sa = (pT + 86400 - cT) % 86400;

            return dt.AddSeconds(-sa);
        }
        private async void copySchedule(ObservableCollection<ScheduleInfo> schedule)
        {
            // A pending copy is cancelled so that only the newest request sets _copySchedule.
            if (_ctForCopySch != null)
            {
                _ctForCopySch.Cancel();
                _ctForCopySch = null;
            }
            _ctForCopySch = new CancellationTokenSource();
            var ct = _ctForCopySch.Token;
            // The token only matters if it is cancelled before the delegate starts; a DeepCopy
            // already running completes and assigns the field.
            await Task.Run(() =>
            {
                _copySchedule = schedule.DeepCopy();
                _ctForCopySch = null;
            }
            , ct);
        }
        #endregion
        #region sp v2.1.5
        private void ChangeLastCheckTime(ArrayList list)
        {
            DateTime now = DateTime.Now;
            // list[0] is a flag and list[1] an int array of hour, minute and second.
            bool optiontimeisnull = (bool)list[0];
            var value = list[1] as int[];
            if (optiontimeisnull == true)
            {
                int x = value[0] * 3600 + value[1] * 60 + value[2];
                int y = now.Hour * 3600 + now.Minute * 60 + now.Second;
                int Difference = x - y;

                // dt is today at the given clock time. For example, {6,0,0} with now at 10:00
                // gives today 06:00.
                DateTime dt = now.AddSeconds(Difference);

                // The string comparison also treats times as equal when they match at the
                // precision of ToString. In that case, or when _lastCheckTime is later, it moves
                // back 24 hours.
                if (_lastCheckTime >= dt || _lastCheckTime.ToString() == dt.ToString())
                {
                    _lastCheckTime = _lastCheckTime.AddHours(-24);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The members from here to GetPlayManagerLangSetting do nothing, so their callbacks are
        /// never invoked.
        /// </summary>
        public void Show(Script[] scripts, Business business, Guid sourceGuid, Dictionary<string, object> userData, ContentControl panel, Action<Business> changedCallback)
        {
        }

        public void ChangeMultiPlayMode(bool mode)
        {
        }

        public void DelScript(Script[] scripts, ContentControl panel)
        {
        }

        public void SetScriptButtonKeys(string[] keys)
        {
        }

        public void StopPlaying(int lineIndex, bool withRemote)
        {
        }

        public void SchedulePlay(Script script, Business business, int repeat, int interval, string[] langs)
        {
        }

        public void PressedStopButton()
        {
        }

        public void GetScript(string scriptKey, Action<Script, Business> callback)
        {
        }

        public void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback)
        {
        }

        public void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> changedCallback)
        {
        }

        public void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> changedCallback)
        {
        }

        public void GetPlayManagerLangSetting(Action<Dictionary<string, string>> callback)
        {
        }

        public bool IsSelectedOperationSchedule()
        {
            // Is true only when the schedule UI exists and has a non-empty title.
            return ScheduleListUi != null && !string.IsNullOrEmpty(ScheduleListUi.ScheduleTitle);
        }

        public void ShowImportProgressFromTouchUi()
        {
            // BeginInvoke queues the overlay and returns before it appears.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _importingprogressUserControl.ImportStatusMessage.Text = "インポート中";
                _host.ShowRegisterd(this, "Overlay", _importingprogressUserControl);
            }));
        }

        // 放送状態はプレイマネージャーのもの（このプラグインはホスト経由で参照する）
        public int[] GetNowPlayingLineIndexes()
        {
            return new int[0];
        }

        public bool IsNowPlaying(int lineIndex)
        {
            return false;
        }

        public int[] GetStopPlayingLineIndexes()
        {
            return new int[0];
        }

        /// <summary>
        /// Both GetCurrent and GetNowPlaying return null rather than an empty array, so callers
        /// must handle null.
        /// </summary>
        public ScriptPlayInfo[] GetCurrent(int lineIndex)
        {
            return null;
        }

        public ScriptPlayInfo[] GetNowPlaying(int lineIndex)
        {
            return null;
        }

        public bool FromPlayWithRemote()
        {
            return false;
        }

        public void GetOperationTime(DateTime? time, ArrayList list)
        {
            // A null time ignores list and leaves _operationTime unchanged.
            if (time.HasValue)
            {
                _operationTime = time;
                ChangeLastCheckTime(list);
            }
        }

        public void ChangeScheduleON(bool status)
        {
            // UI changes need ScheduleListUi; view data and the saved setting are updated even
            // without it.
            if (ScheduleListUi != null)
            {
                ScheduleListUi.ScheduleONStatus = status;
                if (status)
                {
                    _manualPlayUserControl.PlayNow.Visibility = Visibility.Collapsed;
                    _scheduleEventEditUserControl.ModeStatus(string.Empty);
                    if (!string.IsNullOrEmpty(ScheduleListUi?.ScheduleTitle))
                    {
                        // A schedule in master-edit status keeps that status; other titled
                        // schedules switch to operating.
                        if (ScheduleListUi?.ScheduleStatus != ScheduleListUi.MASTEREDIT)
                        {
                            ScheduleListUi.ScheduleStatus = ScheduleListUi.OPERATING;
                        }
                    }
                    IXTERIX.Logs.Log.WriteEntry("ChangeScheduleON", string.Format("自動放送運用がONになりました。IsScheduleON = {0}", status));
                }
                else
                {
                    _manualPlayUserControl.PlayNow.Visibility = Visibility.Visible;
                    _scheduleEventEditUserControl.ModeStatus("manual");
                    if (!string.IsNullOrEmpty(ScheduleListUi?.ScheduleTitle))
                    {
                        if (ScheduleListUi?.ScheduleStatus != ScheduleListUi.MASTEREDIT)
                        {
                            // Turning operation off marks titled schedules as stopped, except
                            // those in master edit.
                            ScheduleListUi.ScheduleStatus = ScheduleListUi.OPERATION_STOPPED;
                        }
                    }
                    IXTERIX.Logs.Log.WriteEntry("ChangeScheduleON", string.Format("自動放送運用がOFFになりました。IsScheduleON = {0}", status));
                }
            }
            if (_scheduleViewData != null)
            {
                foreach (var view in _scheduleViewData)
                {
                    // Each view entry mirrors the new status.
                    view.ScheduleON = status;
                }
            }
            // Falls back to the requested status when the UI is null.
            if (ScheduleListUi != null ? ScheduleListUi.ScheduleONStatus : status)
            {
                // The state is persisted as "ON" or "OFF" under ScheduleOperation.
                SaveSetting("ScheduleOperation", "ON");
                return;
            }
            SaveSetting("ScheduleOperation", "OFF");
        }
        #endregion
    }
}
