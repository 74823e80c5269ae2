/*
 * Fills in display and broadcast data for touch-panel schedule entries. SetSchedules asks the host
 * for each entry's script and business data. It cancels the entry when the data count does not
 * match the script's filled-in variable prompts. Otherwise it walks the entry's stored business
 * data key by key: selectable variables go through GetVariables and SelectVariable, keys
 * containing "numeric" go through Numeric_BusinessChanged, and keys containing "time" go through
 * ModifyTime. The local script sp is shared by the host callbacks and the loop, and is copied into
 * each entry and then reset to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using IXTERIX.Extensions;
using IXTERIX.Broadcasting;
using IXTERIX.Plugin;
using IXTERIX.Scripting;
using IXTERIX.Scheduling;
using IXTERIX.Net;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// タッチパッド用プラグイン。
    /// </summary>
    public partial class TouchPlugin : PluginBase, ITouchPlugin
    {
        #region ITouchPlugin
        /// <summary>
        /// 営業情報変更
        /// </summary>
        private void SetSchedules(ref ObservableCollection<ScheduleInfo> schedules)
        {

            // sp carries the current script between the host callbacks and the check after them;
            // callbacks replace it as the host hands back modified scripts.
            Script sp = new Script();

            // The entries are changed in place; an empty collection leaves everything untouched.
            if (schedules.Count > 0)
            {
                foreach (var si in schedules)
                {
                    if (si.Key != null)
                    {
                        // sp is read after this call returns, so the checks below see this entry's
                        // script only if the callback has run by then.
                        _host.GetScript(si.Key, (script, business) =>
                        {
                            // The entry is usable only when the host's data count equals the
                            // number of distinct keys among variable prompts whose Text is not "".
                            // For example, 3 data items against prompts with keys A, A and B (2
                            // distinct) cancels the entry.
                            if (business.Data.Count != script.EnumDescendants().OfType<VariablePrompt>().Where(n => n.Text != "").ToList().Select(n => n.Key).Distinct().Count())
                            {
                                si.IsEventCancel = true;
                                si.Naiyou = "-";
                                si.Notify = "放送内容取得不可";
                                // sp here has not yet been set to this entry's script, so the
                                // languages are formatted from whatever sp held before.
                                si.GuidableLangs = FormatLanguage(sp, si.LangList);
                                return;
                            }
                            sp = script;
                            // others holds every variable prompt, including empty ones, and is
                            // later handed to SetItemsTree when data is rebuilt.
                            var others = script.EnumDescendants().OfType<VariablePrompt>().Select(vp => vp);

                            #region 放送変数帳票
                            if (si.BusinessData != null)
                            {
                                // Edits go to the object returned by DeepCopy, while the rebuild
                                // below still reads values from si.BusinessData.
                                Business biz = si.BusinessData.DeepCopy();
                                for (int i = 0; i < biz.Data.Count; i++)
                                {
                                    var key = biz.Data.ElementAt(i).Key;
                                    dynamic text = biz.Data.ElementAt(i).Value;
                                    string variableKey = null;

                                    // This unbraced if governs the whole if / else-if chain below,
                                    // so keys containing "ScheduleId" are skipped entirely.
                                    if (key != null && !key.Contains("ScheduleId"))
                                        

                                        if (!key.Contains("numeric") && !key.Contains("time"))
                                        {
                                            // The callback ends with the key of the last parameter
                                            // whose text equals the stored value, or else the
                                            // host's selection. For example, with params (A→a,
                                            // B→b) and text "B", the first pass sets selection and
                                            // the second overwrites it with "b". A null or empty
                                            // list leaves variableKey null.
                                            _host.GetVariables(sp, key, business, (vlist, selection) =>
                                            {
                                                if (vlist != null)
                                                {
                                                    vlist.ForEach(param =>
                                                    {
                                                        if (param["text"] == text) //値取得
                                                        {
                                                            variableKey = param["key"];
                                                        }
                                                        if (variableKey == null)
                                                            variableKey = selection;

                                                    });
                                                }
                                            });
                                            // Only the SelectVariable call depends on this check;
                                            // the assignment to si.BusinessData below runs in
                                            // either case.
                                            if (variableKey != null)

                                                _host.SelectVariable(sp, key, variableKey, business, (scp, bs) =>
                                                {
                                                    sp = scp;


                                                    // The rebuilt data replaces biz after selection and
                                                    // always carries the key "Traffic".
                                                    Business rebuiltBiz = new Business();
                                                    rebuiltBiz.Key = "Traffic";

                                                    foreach (var bkey in biz.Data)
                                                    {
                                                        if (bkey.Key != key)
                                                        {
                                                            // Other keys take the value from the entry's
                                                            // original data when it has that exact key.
                                                            if (si.BusinessData.Data.Keys.Contains(bkey.Key))
                                                            {
                                                                rebuiltBiz.Data[bkey.Key] = si.BusinessData.Data[bkey.Key];
                                                            }
                                                            else
                                                            {
                                                                // Failing an exact match, a key such as "Name_2"
                                                                // falls back to its prefix "Name", and the prompt
                                                                // tree of every primary-language node of sp is
                                                                // refreshed from the rebuilt data.
                                                                string[] keyArray = bkey.Key.Split('_');
                                                                if (keyArray.Count() > 0 && si.BusinessData.Data.Keys.Contains(keyArray[0]))
                                                                {
                                                                    rebuiltBiz.Data[keyArray[0]] = si.BusinessData.Data[keyArray[0]];
                                                                    foreach (var n in sp.EnumFilterByPrimaryLanguage())
                                                                    {
                                                                        SetItemsTree(n, rebuiltBiz, others);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The key just selected keeps the value from the
                                                            // working copy.
                                                            rebuiltBiz.Data[key] = biz.Data[key];
                                                        }
                                                    }
                                                    biz = rebuiltBiz;

                                                });
                                            si.BusinessData = biz;
                                        }

                                        else if (key.Contains("numeric"))
                                        {
                                            // A fixed numeric key like "Count_4" replaces the
                                            // plain "Count" entry in biz, so the digit count in
                                            // the suffix reaches Numeric_BusinessChanged.
                                            if (si.FixedBusiness != null)
                                            {
                                                foreach (KeyValuePair<string, object> num in si.FixedBusiness.Data)
                                                {
                                                    if (num.Key.Contains("numeric"))
                                                    {

                                                        string[] ks = num.Key.Split('_');

                                                        if (biz.Data.Keys.Contains(ks[0]))
                                                        {
                                                            biz.Data.Remove(ks[0]);
                                                            biz.Data[num.Key] = num.Value;
                                                        }
                                                    }
                                                }
                                            }
                                            si.BusinessData = Numeric_BusinessChanged(sp, biz, business);
                                        }
                                        else if (key.Contains("time"))
                                        {
                                            // The host's current time is the default. When text is
                                            // non-null, TryParse overwrites it, and a failed parse
                                            // sets it to DateTime.MinValue.
                                            DateTime dateBiz = (DateTime)business.Data[key];
                                            if (text != null)
                                            {
                                                DateTime.TryParse(text.ToString(), out dateBiz);

                                            }
                                            _host.ModifyTime(sp, key, dateBiz, business, (scp, bs) =>
                                            {
                                                sp = scp;
                                                // Only keys already in the working copy take the
                                                // value the host returns.
                                                if (biz.Data.ContainsKey(key))
                                                {
                                                    biz.Data[key] = bs.Data[key];
                                                }

                                            });

                                            si.BusinessData = biz;
                                        }

                                }
                            }
                            #endregion
                        });
                    }
                    // On success the entry gets the script, its first sub-item as content text,
                    // and its languages. sp is then cleared, so an entry whose script never
                    // arrives falls to the cancel branch.
                    if (sp != null && sp.Key != null)
                    {
                        si.ScriptData = sp;
                        si.Naiyou = sp.SubItems[0].ToString();
                        si.ScriptData = sp;
                        si.GuidableLangs = FormatLanguage(sp, si.LangList);
                        sp = null;
                    }
                    else
                    {
                        si.IsEventCancel = true;
                        si.Naiyou = "-";
                        si.Notify = "放送内容取得不可";
                        si.GuidableLangs = FormatLanguage(sp, si.LangList);
                    }
                }
            }
        }

        /// <summary>
        /// Builds new "Traffic" business data from sBiz and writes values into the script's
        /// matching variable prompts and into realBiz. A null script gives an empty result. For
        /// each data key and each prompt, only the prompt whose key equals the part of the data key
        /// before "_" is changed. Non-numeric keys are copied through afterwards.
        /// </summary>
        private Business Numeric_BusinessChanged(Script script, Business sBiz, Business realBiz)
        {
            Business bz = new Business();
            bz.Key = "Traffic";
            if (script != null)
            {
                foreach (KeyValuePair<string, dynamic> data in sBiz.Data)
                {
                    foreach (VariablePrompt n in script.EnumDescendants().OfType<VariablePrompt>())
                    {
                        if (!data.Key.Contains("ScheduleId"))
                        {
                            if (data.Key.Contains("numeric"))
                            {
                                // A key such as "Price_3" splits into the prompt key "Price" and
                                // the digit limit "3". A key with no "_" gives only the prompt
                                // key.
                                string[] key = data.Key.Split('_');
                                if (key.Count() > 1)
                                {
                                    string sc = "0";
                                    // An empty or null value counts as "0".
                                    if (string.IsNullOrEmpty(data.Value) == false)
                                    {
                                        sc = (string)data.Value;
                                    }
                                    string pp = "3";
                                    pp = key[1];
                                    string value;
                                    // A value longer than the digit limit becomes "0". With limit
                                    // "3", "1234" (4 characters) gives "0", while "12" stays "12".
                                    // int.Parse throws if the suffix is not an integer.
                                    if (int.Parse(pp) < sc.Length)
                                    {
                                        value = "0";
                                    }
                                    else
                                    {
                                        value = sc;
                                    }
                                    if (n.Key == key[0])
                                    {
                                        // realBiz is only updated for keys it already has, but the
                                        // result and the prompt always get the value.
                                        if (realBiz.Data.ContainsKey(n.Key))
                                        {
                                            realBiz.Data[n.Key] = value;
                                        }
                                        bz.Data[n.Key] = value;
                                        n.Text = value;
                                        n.RealText = n.Text;
                                        // The digit limit is stored on the prompt as text.
                                        n.Digit = pp;
                                    }
                                }
                                else
                                {
                                    // Numeric keys without a digit suffix are copied as they are
                                    // when non-empty.
                                    if (!string.IsNullOrEmpty(data.Value))
                                    {
                                        string dd = (string)data.Value;
                                        if (n.Key == key[0])
                                        {
                                            if (realBiz.Data.ContainsKey(n.Key))
                                            {
                                                realBiz.Data[n.Key] = dd;
                                            }
                                            bz.Data[n.Key] = dd;
                                            n.Text = dd;
                                            n.RealText = n.Text;
                                        }
                                    }
                                    else
                                    {
                                        if (n.Key == key[0])
                                        {
                                            string d;
                                            // An empty value falls back to the prompt's InitValue,
                                            // or "0" if that is empty. Unlike the branches above,
                                            // this one leaves realBiz and RealText unchanged.
                                            if (!String.IsNullOrEmpty(n.InitValue))
                                            {
                                                d = n.InitValue;
                                            }
                                            else
                                            {
                                                d = "0";
                                            }
                                            bz.Data[n.Key] = d;
                                            n.Text = d;
                                        }
                                    }

                                }

                            }
                        }
                    }

                }

                #region その他変数
                // Keys without "numeric", including "ScheduleId" ones, are copied unchanged unless
                // a prompt step already set the same key.
                foreach (var numData in sBiz.Data.Where(n => !n.Key.Contains("numeric")).ToList())
                {
                    if (!bz.Data.Keys.Contains(numData.Key))
                    {
                        bz.Data[numData.Key] = numData.Value;
                    }
                }
                #endregion
            }

            // The result holds only what the steps above added, so numeric keys that match no
            // prompt do not appear in it.
            return bz;
        }
        #endregion
    }
}
