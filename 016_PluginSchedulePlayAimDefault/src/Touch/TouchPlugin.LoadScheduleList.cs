/*
 * Rebuilds the touch UI's master schedule lists from an imported schedule file and passes them to
 * SaveMasterSchedule, or shows an import failure on the UI thread when the file holds no
 * schedules. Each entry's script key is checked against the loaded scripts. Entries that cannot be
 * used are still listed, flagged and without a script. Usable ones fetch their script and business
 * data from the host and have each imported selection, numeric and time value applied, with
 * mismatches written to the import error log. The host calls take callbacks, and the results they
 * store in allVariables, vkey, script and business are read right after each call returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IXTERIX.Broadcasting;
using IXTERIX.Logs;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// タッチ AIM 用プラグインです。
    /// </summary>
    public partial class TouchPlugin : PluginBase, ITouchPlugin
    {
        /// <summary>
        /// For each named schedule in importData, it picks an offset, turns each ScheduleData into
        /// a ScheduleInfoView and stores the time-sorted collection under the schedule key. The
        /// seventh ScheduleInfo argument is true for entries not bound to a script and false for
        /// fully built ones.
        /// </summary>
        private void LoadScheduleList(AssembleScheduleFile importData)
        {
            // Keyed by schedule name, filled per schedule below and passed whole to
            // SaveMasterSchedule.
            Dictionary<string, ObservableCollection<ScheduleInfoView>> schedulelist = new Dictionary<string, ObservableCollection<ScheduleInfoView>>();


            // (マスター取り込みスケジュールファイルのスクリプトキー情報 )          
            List<string> scriptKeys = _scripts.Select(n => n.Key).ToList();

            // The host's callback below replaces this dictionary rather than merging into it; each
            // entry maps a variable name to the texts that variable may take.
            Dictionary<string, List<string>> allVariables = new Dictionary<string, List<string>>(); ;

            // The plain-variable lookups below read allVariables, so they see the host's lists
            // only if this callback has run by then; otherwise every lookup finds nothing and is
            // logged.
            _host.GetAllVariables(variable => { allVariables = variable; });

            // An import with no schedules at all skips saving and goes to the failure branch at
            // the end.
            if (importData._scheduleOriginalData.Count > 0)
            {
                foreach (var schedule in importData._scheduleOriginalData)
                {
                    // Entries with a null or empty key are skipped and get no list in
                    // schedulelist.
                    if (!string.IsNullOrEmpty(schedule.Key))
                    {
                        // Default offset; both branches below overwrite it.
                        string offset = "00:00";

                        // モデルフォルダのデータ 0件

                        if (schedule.Value.Count == 0)
                        {
                            // With no ScheduleData, the offset comes from the _scheduleOffsetList
                            // entry whose _name equals the schedule key, so an empty schedule
                            // still keeps its offset.
                            offset = importData._scheduleOffsetList.FirstOrDefault(n => n._name == schedule.Key)._offset;
                        }
                        else
                        {
                            // モデルフォルダに時刻に対応したデータがある時
                            offset = schedule.Value.FirstOrDefault()._offset;
                        }


                        // Works on a list copy of the schedule's data entries.
                        List<AssembleScheduleFile.ScheduleData> scheduleData = schedule.Value.ToList();

                        ObservableCollection<ScheduleInfoView> schedules = new ObservableCollection<ScheduleInfoView>();

                        foreach (var data in scheduleData)
                        {

                            // Keys with fewer than three '_'-separated parts, e.g. "a_b" giving
                            // two, are kept without script or business and flagged true.
                            if (data._scriptkey.Split('_').Count() < 3)
                            {
                                Console.WriteLine("不正なキーです");
                                var importSchedule =
                                    new ScheduleInfoView(
                                        new ScheduleInfo(
                                        offset, data._time, null, data._lang, data._scriptkey, null, true, data._repeat, data._interval, null));
                                schedules.Add(importSchedule);
                            }
                            else
                            {
                                // A well-formed key that matches none of the loaded scripts is
                                // kept the same way, flagged true.
                                if (!scriptKeys.Contains(data._scriptkey))
                                {
                                    Console.WriteLine("タッチUIに存在しないキーです");
                                    var importSchedule =
                                        new ScheduleInfoView(
                                            new ScheduleInfo(
                                                offset, data._time, null, data._lang, data._scriptkey, null, true, data._repeat, data._interval, null));
                                    schedules.Add(importSchedule);
                                }
                                else
                                {
                                    // The entry is added inside this callback, so it is in
                                    // schedules for the sort below only if the host calls back
                                    // before GetScript returns.
                                    _host.GetScript(data._scriptkey, (script, business) =>
                                    {
                                        // Counts distinct keys of VariablePrompt descendants with
                                        // non-empty text; prompts keyed A, A and B with text plus
                                        // C with empty text give 2.
                                        var listCount = script.EnumDescendants().OfType<VariablePrompt>().ToList().Where(n => n.Text != "").Select(n => n.Key).Distinct().Count();

                                        // When the business holds a different number of entries
                                        // than that count, the business is kept but no script is
                                        // attached and the entry is flagged true, skipping all
                                        // variable import.
                                        if (business.Data.Count != listCount)
                                        {
                                            var importSchedule =
                                                new ScheduleInfoView(
                                                new ScheduleInfo(
                                                    offset, data._time, null, data._lang, data._scriptkey, business, true, data._repeat, data._interval, null));
                                            schedules.Add(importSchedule);
                                        }
                                        else
                                        {
                                            // setBiz collects each imported value that was
                                            // applied, under the import-side key spelling, and
                                            // becomes the last ScheduleInfo argument.
                                            Business setBiz = new Business();
                                            setBiz.Key = "Traffic";

                                            // シナリオ側のvariableKey
                                            if (data._importBiz.Data != null)
                                            {
                                                for (int i = 0; i < data._importBiz.Data.Count; i++)
                                                {
                                                    // The part before the first '#' is used for the
                                                    // allVariables lookup, e.g. "x_y#2" gives "x_y";
                                                    // without '#', key stays null and the whole key is
                                                    // used.
                                                    var variableKey = data._importBiz.Data.ElementAt(i).Key;
                                                    String key = null;

                                                    int index = variableKey.IndexOf("#");
                                                    if (index >= 0)
                                                    {
                                                        // "#"が見つかった場合、"#"より前の文字を切り出す
                                                        key = variableKey.Remove(index);
                                                    }

                                                    var text = data._importBiz.Data.ElementAt(i).Value;

                                                    // Keys containing neither "time" nor "numeric" are
                                                    // selection variables; a key containing both goes to
                                                    // the numeric branch, which is tested first.
                                                    if (variableKey.IndexOf("time") < 0 && variableKey.IndexOf("numeric") < 0)
                                                    {
                                                        List<String> variable = null;
                                                        if (key != null)
                                                        {
                                                            // On no match, FirstOrDefault yields a default pair
                                                            // whose Value is null, which leads to the log at the
                                                            // end of this branch.
                                                            var kv = allVariables.FirstOrDefault(n => n.Key == key);
                                                            variable = kv.Value;
                                                        }
                                                        else
                                                        {
                                                            var kv = allVariables.FirstOrDefault(n => n.Key == variableKey);
                                                            variable = kv.Value;
                                                        }

                                                        if (variable != null)
                                                        {
                                                            // The imported text must be one of the texts allowed
                                                            // for that variable; otherwise the text itself is
                                                            // logged.
                                                            if (variable.Count(n => n == text) > 0)
                                                            {
                                                                // The second '_' segment names the business entry to
                                                                // change, e.g. "v_color_1" targets "color".
                                                                String[] parseKey = variableKey.Split('_');

                                                                if (parseKey.Length > 1 && business.Data.Keys.Contains(parseKey[1]))
                                                                {
                                                                    String vkey = null;

                                                                    // Finds the option whose "text" equals the imported
                                                                    // text and keeps its "key"; if several match, the
                                                                    // last wins, and vkey stays null when vlist is null
                                                                    // or nothing matches.
                                                                    _host.GetVariables(script, parseKey[1], business, (vlist, selection) =>
                                                                    {
                                                                        if (vlist != null)
                                                                        {
                                                                            vlist.ForEach(param =>
                                                                            {
                                                                                if (param["text"] == text)
                                                                                {
                                                                                    vkey = param["key"];
                                                                                }
                                                                            });
                                                                        }
                                                                    });

                                                                    if (vkey != null)
                                                                    {
                                                                        // The updated script and business from
                                                                        // SelectVariable replace the locals, so later values
                                                                        // and the final ScheduleInfo build on them.
                                                                        _host.SelectVariable(script, parseKey[1], vkey, business, (sc, biz) =>
                                                                        {
                                                                            script = sc;
                                                                            business = biz;
                                                                        });
                                                                        // Business is keyed by the segment, setBiz by the
                                                                        // full import key.
                                                                        business.Data[parseKey[1]] = text;
                                                                        setBiz.Data[variableKey] = text;
                                                                    }
                                                                    else
                                                                    {
                                                                        // With no matching option, setBiz keeps the
                                                                        // business's current value for that segment and the
                                                                        // unmatched text is logged.
                                                                        setBiz.Data[variableKey] = business.Data.FirstOrDefault(n => n.Key == parseKey[1]).Value;
                                                                        ImportErrorLog(text, data, schedule.Key);
                                                                    }

                                                                }
                                                                else
                                                                {
                                                                    // Logs the segment when the key has one but the
                                                                    // business lacks it, or the whole key when it has no
                                                                    // '_'.
                                                                    ImportErrorLog(parseKey.Length > 1 ? parseKey[1] : variableKey, data, schedule.Key);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ImportErrorLog(text, data, schedule.Key);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ImportErrorLog(variableKey, data, schedule.Key);
                                                        }
                                                    }
                                                    // 数値プロンプトの場合
                                                    else if (variableKey.IndexOf("numeric") >= 0)
                                                    {
                                                        // The first '_' segment is matched as a substring of
                                                        // business keys; for "numeric1_x", the first
                                                        // business key containing "numeric1" is used.
                                                        var numkey = variableKey.Split('_');
                                                        var scriptvalue = business.Data.Where(item => item.Key.Contains(numkey[0])).FirstOrDefault();

                                                        // A default pair has a null Key, so no match leads
                                                        // to the log below.
                                                        if (!string.IsNullOrEmpty(scriptvalue.Key))
                                                        {
                                                            foreach (var numprompt in script.EnumDescendants().OfType<VariablePrompt>())
                                                            {
                                                                // Each prompt with this key gets the business value
                                                                // held before the import overwrites it after the
                                                                // loop.
                                                                if (scriptvalue.Key == numprompt.Key)
                                                                {
                                                                    var num = numprompt;
                                                                    num.Text = scriptvalue.Value.ToString();
                                                                }
                                                            }
                                                            business.Data[scriptvalue.Key] = text;
                                                            // setBiz stores the value under the import key with
                                                            // "numeric" replaced by "数値".
                                                            variableKey = variableKey.Replace("numeric", "数値");
                                                            setBiz.Data[variableKey] = text;
                                                        }
                                                        else
                                                        {
                                                            ImportErrorLog(numkey[0], data, schedule.Key);
                                                        }
                                                    }
                                                    else if (variableKey.IndexOf("time") >= 0)
                                                    {

                                                        // The first business key containing "time" is the
                                                        // fallback target; if the business has none, Key is
                                                        // null and the value is dropped without a log.
                                                        var scriptkey = business.Data.FirstOrDefault(n => n.Key.IndexOf("time") >= 0).Key;


                                                        if (scriptkey != null)
                                                        {
                                                            // With "時刻" removed, the import key is matched as a
                                                            // substring of the business's time keys; when none
                                                            // contains it, the error is logged and the fallback
                                                            // key is still modified.
                                                            var searchKey = variableKey.Replace("時刻", "");

                                                            var seachList = business.Data.Where(item => item.Key.IndexOf("time") >= 0).Select(item => item.Key).ToList();

                                                            if (searchKey != "")
                                                            {
                                                                var scKey = seachList.FirstOrDefault(n => n.IndexOf(searchKey) >= 0);
                                                                if (scKey != null)
                                                                {
                                                                    scriptkey = scKey;
                                                                }
                                                                else
                                                                {
                                                                    ImportErrorLog(variableKey, data, schedule.Key);
                                                                }
                                                            }

                                                            try
                                                            {
                                                                // The cast to DateTime throws if the imported value
                                                                // is not one; the catch logs the message, and the
                                                                // value is left out of both business and setBiz.
                                                                _host.ModifyTime(script, scriptkey, (System.DateTime)text, business, (sc, biz) =>
                                                                {
                                                                    script = sc;
                                                                    business = biz;
                                                                });

                                                                // Both record the value as a long time string, with
                                                                // setBiz using the key where "time" is replaced by
                                                                // "時刻".
                                                                business.Data[scriptkey] = text.ToLongTimeString();
                                                                variableKey = variableKey.Replace("time", "時刻");
                                                                setBiz.Data[variableKey] = text.ToLongTimeString();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteEntry("LoadScheduleList", ex.Message);
                                                            }

                                                        }
                                                    }
                                                }
                                            }

                                            // Fully processed entries carry script, business and
                                            // setBiz and are flagged false.
                                            var importSchedule = new ScheduleInfoView(new ScheduleInfo(offset, data._time, script, data._lang, data._scriptkey, business, false, data._repeat, data._interval, setBiz));
                                            schedules.Add(importSchedule);
                                        }


                                    });

                                }
                            }

                        }

                        // Orders by AnalysisTime, so entries at 10:00 and 09:30 end up 09:30
                        // first.
                        ScheduleInfoView[] sortSchedules = schedules.OrderBy(item => item.AnalysisTime).ToArray();
                        schedulelist[schedule.Key] = ScheduleListUi.CheckTimeOverlap(schedules);
                        // The dictionary entry ends up as a new collection over the sorted array.
                        schedulelist[schedule.Key] = new ObservableCollection<ScheduleInfoView>(sortSchedules);
                    }
                }
                //スケジュールリストの作成
                this.SaveMasterSchedule(schedulelist, importData);
            }
            else
            {
                // BeginInvoke queues the update on the application's dispatcher thread, where
                // controls may be touched, and returns without waiting for it.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // The leading ideographic spaces pad the first line of the message, which
                    // reports that the import failed and that the application will close.
                    _importingprogressUserControl.ImportStatusMessage.Text = "\u3000\u3000\u3000 インポート失敗\r\nアプリケーションを終了します。";
                    _importingprogressUserControl.ImportFinish(true);
                    // Makes WPF re-query CanExecute, so command-bound controls refresh once the
                    // import has ended.
                    CommandManager.InvalidateRequerySuggested();
                }));
            }
        }
    }
}
