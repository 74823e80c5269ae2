/*
 * Supplies the UI side of a resolver for the businesses in SUPPORTED_BUSINESSES. It picks a WPF
 * input control by the "hint" text, places it in a host panel and routes the control's result back
 * into VariableContainer. Most other queries check the business and hint, return early for "time"
 * and "numeric" hints, and otherwise go to the VariableContainer singleton. The Get* and Select*
 * methods report success with true even when they do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    class ResolverUi : Resolver, IBusinessResolverWithUi
    {
        /// <summary>
        /// Maps a hint to a factory that builds, attaches and prepares a control; "time" gives the
        /// hour/minute control, "numeric" the numeric one, and any other text, including a variable
        /// name, falls back to the string control.
        /// </summary>
        private static Action<Action<UserControl>, Business, Dictionary<string, string>, Func<string, string, string>, Action<string, Dictionary<string, string>>> GetControl(string hint)
        {
            if (hint == "time")
            {
                return createHourMinResolverControl;
            }
            else if (hint == "numeric")
            {
                return createNumericResolverControl;
            }
            else
            {
                return createStringResolverControl;
            }
        }
        #region IBusinessResolverWithUi
        /// <summary>
        /// A blank can be filled when the business key is supported and the hint is non-empty, and
        /// the hint is "time", "numeric" or a name VariableContainer reports as a variable.
        /// </summary>
        public bool CanFillBlankBusiness(Business business, string hint)
        {
            if (business == null || !SUPPORTED_BUSINESSES.Contains(business.Key) || string.IsNullOrEmpty(hint))
            {
                return false;
            }
            if (hint == "time" || hint == "numeric")
            {
                return true;
            }

            VariableContainer vc = VariableContainer.GetInstance();
            return vc.IsIncludedInVariable(hint);
        }

        public bool CanJudgeCondition(Business business, Case @case)
        {
            return false;
        }

        /// <summary>
        /// The control goes to attachFunc before Prepare runs, so it is already in its host when it
        /// gets its data and callbacks; the two sibling factories below keep the same order.
        /// </summary>
        private static void createStringResolverControl(Action<UserControl> attachFunc, Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string, Dictionary<string, string>> resultCallback)
        {
            var control = new StringResolverControl();
            attachFunc(control);
            control.Prepare(business, searchinfo, converter, resultCallback);
        }

        private static void createHourMinResolverControl(Action<UserControl> attachFunc, Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string, Dictionary<string, string>> resultCallback)
        {
            var control = new HourMinResolverControl();
            attachFunc(control);
            control.Prepare(business, searchinfo, converter, resultCallback);
        }

        private static void createNumericResolverControl(Action<UserControl> attachFunc, Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string, Dictionary<string, string>> resultCallback)
        {
            var control = new NumericResolverControl();
            attachFunc(control);
            control.Prepare(business, searchinfo, converter, resultCallback);
        }

        public bool ShowFillBlankBusiness(Business business, Dictionary<string, string> searchinfo, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, ContentControl panel, Func<string, string, string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback)
        {
            // The indexer throws if searchinfo has no "hint" entry, so callers must always supply
            // one here, unlike in QueryDefaultVariable.
            string hint = searchinfo["hint"];

            if (business == null || !SUPPORTED_BUSINESSES.Contains(business.Key) || string.IsNullOrEmpty(hint))
            {
                return false;
            }
            var attachFunc = GetControl(hint);
            if (attachFunc != null)
            {
                // Hosts the chosen control as the panel's content, and turns its result into a
                // VariableContainer.SelectVariable call.
                attachFunc(
                    (control) => {
                        panel.Content = control;
                    },
                    business,
                    searchinfo,
                    converter,
                    (paramKey, freeTexts) =>
                    {
                        VariableContainer vc = VariableContainer.GetInstance();
                        // A null paramKey passes the control's free texts; a non-empty key passes
                        // that parameter key; an empty string uses the overload that takes neither
                        // searchinfo nor converter.
                        if (paramKey == null)
                        {
                            vc.SelectVariable(business, searchinfo, freeTexts, getVariables, funcConvert, converter, changedCallback);
                        }
                        else if (!string.IsNullOrEmpty(paramKey))
                        {
                            vc.SelectVariable(business, searchinfo, paramKey, getVariables, funcConvert, converter, changedCallback);
                        }
                        else
                        {
                            vc.SelectVariable(business, getVariables, funcConvert, changedCallback);
                        }
                    }
                    );
                return true;
            }
            return false;
        }

        public bool ShowJudgeCondition(Business business, Case @case, ContentControl panel, Action<object> changedCallback)
        {
            return false;
        }

        public KeyValuePair<string, string> QueryDefaultVariable(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter)
        {
            // Starts as an empty pair, which is the answer for every early return.
            KeyValuePair<string, string> ret = new KeyValuePair<string, string>("", "");
            string hint = "";
            if (searchinfo.ContainsKey("hint"))
            {
                hint = searchinfo["hint"];
            }
            if (business == null || !SUPPORTED_BUSINESSES.Contains(business.Key) || string.IsNullOrEmpty(hint))
            {
                return ret;
            }
            // For "Schedule" no hint ever reaches VariableContainer, so it always gets the empty
            // pair; for example, hint "numeric" skips the inner if and returns ret unchanged.
            if (business.Key == "Schedule")
            {
                if (hint == "time")
                {
                    return ret;
                }
            }
            else
            {
                // Other supported businesses get the empty pair for "time" and "numeric", and ask
                // VariableContainer for a default for any other hint.
                if (hint == "time" || hint == "numeric")
                {
                    ret = new KeyValuePair<string, string>("", "");
                }
                else
                {
                    VariableContainer vc = VariableContainer.GetInstance();
                    ret = vc.QueryDefaultVariable(business, searchinfo, converter);
                }
            }
            return ret;
        }

        public string QueryVariableKey(Business business, string key, string hint, Func<string, string, string> converter)
        {
            string ret = "";
            if (business == null || !SUPPORTED_BUSINESSES.Contains(business.Key) || string.IsNullOrEmpty(hint))
            {
                return ret;
            }
            // "Schedule" reads its Data entry by the hint itself, while other businesses read it
            // by the key argument; with hint "speed" and key "p1", Schedule uses Data["speed"] and
            // others use Data["p1"]. A missing or null entry leaves the result empty.
            if (business.Key == "Schedule")
            {
                if (hint == "time" || hint == "numeric")
                {
                    return "";
                }
                if (business.Data.ContainsKey(hint) && business.Data[hint] != null)
                {
                    ret = VariableContainer.GetInstance().QueryVariableKey(hint, business.Data[hint], converter);
                }
            }
            else
            {
                if (hint == "time" || hint == "numeric")
                {
                    return "";
                }
                if (business.Data.ContainsKey(key) && business.Data[key] != null)
                {
                    ret = VariableContainer.GetInstance().QueryVariableKey(hint, business.Data[key], converter);
                }
            }
            return ret;
        }

        public bool GetVariables(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<List<Dictionary<string, string>>, string> callback)
        {
            // Needs a non-null business and a "hint" entry in searchinfo, since neither is checked
            // before use.
            string hint = searchinfo["hint"];
            if (business.Key == "Schedule")
            {
                // For "time" and "numeric" hints the callback is never invoked, though the method
                // still returns true.
                if (hint == "time" || hint == "numeric")
                {

                }
                else
                {
                    VariableContainer vc = VariableContainer.GetInstance();
                    vc.GetVariables(business, searchinfo, converter, callback);
                }
            }
            else
            {
                if (hint == "time" || hint == "numeric")
                {

                }
                else
                {
                    VariableContainer vc = VariableContainer.GetInstance();
                    vc.GetVariables(business, searchinfo, converter, callback);
                }
            }
            return true;
        }

        /// <summary>
        /// Passes straight through to VariableContainer with no business or hint checks.
        /// </summary>
        public bool SelectVariable(Business business, Dictionary<string, string> searchinfo, string paramKey, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
            VariableContainer vc = VariableContainer.GetInstance();
            vc.SelectVariable(business, searchinfo, paramKey, getVariables, funcConvert, converter, callback);
            return true;
        }

        public bool ModifyTime(Business business, Dictionary<string, string> searchinfo, DateTime dtValue, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter, Action callback)
        {
            // With a null callback nothing changes, not even the business data.
            if (callback != null)
            {
                // The new time is stored under searchinfo["key"] before the reselect call and
                // before callback runs, so both run after Data holds it; the reselect result
                // itself is discarded by the empty callback.
                business.Data[searchinfo["key"]] = dtValue;
                VariableContainer vc = VariableContainer.GetInstance();
                vc.SelectVariable(business, getVariables, funcConvert, (list, list2) =>
                {

                });
                callback();
            }

            return true;
        }

        /// <summary>
        /// Returns true whether or not a callback was given; with one, it receives every variable
        /// VariableContainer lists for this converter.
        /// </summary>
        public bool GetAllVariables(Func<string, string, string> converter, Action<Dictionary<string, List<string>>> callback)
        {
            if (callback != null)
            {
                callback(VariableContainer.GetInstance().GetAllVariables(converter));
            }
            return true;
        }

        /// <summary>
        /// A null callback skips the column lookup entirely.
        /// </summary>
        public bool GetColumns(Action<Dictionary<string, int>> callback)
        {
            if (callback != null)
            {
                callback(VariableContainer.GetInstance().GetAllColumns());
            }
            return true;
        }

        #endregion
    }
}
