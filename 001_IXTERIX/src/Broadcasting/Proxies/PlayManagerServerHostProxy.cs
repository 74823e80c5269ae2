/*
 * Implements both play manager host interfaces by forwarding to delegates supplied at
 * construction: condition evaluation, variable conversion, prompt selection, three
 * script-expansion overloads, output queueing and cancelling, sound file output and
 * variable-parameter listing. Each forwarder checks its delegate and otherwise returns false or
 * null. RegisterOutput relays an output's three events through this proxy's events, keeping the
 * original sender. OutputSoundFiles does work of its own. Before handing the script to its
 * delegate, it resolves variables and prompt keys in the script's tree and reports, per language,
 * each index at which more than one key was reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Plugin;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.Proxies
{
    using System.Xml.XPath;
    using IXTERIX.Broadcasting.Library.Base;
    using IXTERIX.Net.Tcp.Events;

    public class PlayManagerServerHostProxy : IPlayManagerServerHost, IPlayManagerHost
    {
        /// <summary>
        /// A named delegate type is needed because Func cannot declare an out parameter.
        /// </summary>
        public delegate bool ApplyConditionDelegate(Business business, Condition condition, out bool result);

        private ApplyConditionDelegate _funcApplyCondition;
        private Func<Business, VariablePrompt, bool> _funcConvertVariable;
        private Func<string, string, string, string> _funcSelectPrompt;
        private Func<LanguageSet, bool> _funcReleaveScript;
        private Func<string, string, List<string>> _funcReleaveScript2;
        private Func<LanguageSet, Action<int, string>, bool> _funcReleaveScript3;
        private Func<ScriptPlayInfo[], bool> _funcOutputAddQueue;
        private Func<int, OutputCancelMode, bool> _funcOutputCancel;
        private Action<ScriptPlayInfo, Dictionary<string, string>, Action<string, string, string, bool>, Action<string, List<string>>> _funcOutputSoundFiles;
        private Func<string[], Dictionary<string, List<KeyValuePair<string, string>>>> _funcEnumVariableParams;

        public event ScriptPlayEventHandler ScriptPlayEnd;

        public event ScriptPlayEventHandler ScriptPlayChange;

        public event LanguageQueryEventHandler LanguageSetBeforePlay;

        /// <summary>
        /// Any delegate may be null; only the members that use that delegate fall back to defaults,
        /// and the rest work normally.
        /// </summary>
        public PlayManagerServerHostProxy(
            ApplyConditionDelegate funcApplyCondition,
            Func<Business, VariablePrompt, bool> funcConvertVariable,
            Func<string, string, string, string> funcSelectPrompt,
            Func<LanguageSet, bool> funcReleaveScript,
            Func<string, string, List<string>> funcReleaveScript2,
            Func<LanguageSet, Action<int, string>, bool> funcReleaveScript3,
            Func<ScriptPlayInfo[], bool> funcOutputAddQueue,
            Func<int, OutputCancelMode, bool> funcOutputCancel,
            Action<ScriptPlayInfo, Dictionary<string, string>, Action<string, string, string, bool>, Action<string, List<string>>> funcOutputSoundFiles,
            Func<string[], Dictionary<string, List<KeyValuePair<string, string>>>> funcEnumVariableParams)
        {
            _funcApplyCondition = funcApplyCondition;
            _funcConvertVariable = funcConvertVariable;
            _funcSelectPrompt = funcSelectPrompt;
            _funcReleaveScript = funcReleaveScript;
            _funcReleaveScript2 = funcReleaveScript2;
            _funcReleaveScript3 = funcReleaveScript3;
            _funcOutputAddQueue = funcOutputAddQueue;
            _funcOutputCancel = funcOutputCancel;
            _funcOutputSoundFiles = funcOutputSoundFiles;
            _funcEnumVariableParams = funcEnumVariableParams;
        }

        /// <summary>
        /// Each call adds subscriptions, so registering the same output twice relays each event
        /// twice.
        /// </summary>
        public void RegisterOutput(IOutput playManagerServer)
        {
            playManagerServer.ScriptPlayEnd += Output_ScriptPlayEnd;
            playManagerServer.ScriptPlayChange += Output_ScriptPlayChange;
            playManagerServer.LanguageSetBeforePlay += Output_LanguageSetBeforePlay;
        }

        private void Output_LanguageSetBeforePlay(object sender, LanguageQueryEventArgs e)
        {
            // The same args object is passed on, so anything a subscriber sets on it lands on the
            // object the output raised.
            LanguageSetBeforePlay?.Invoke(sender, e);
        }

        private void Output_ScriptPlayEnd(object sender, ScriptPlayEventArgs e)
        {
            ScriptPlayEnd?.Invoke(sender, e);
        }

        private void Output_ScriptPlayChange(object sender, ScriptPlayEventArgs e)
        {
            ScriptPlayChange?.Invoke(sender, e);
        }

        public bool ApplyCondition(Business business, Condition condition, out bool result)
        {
            if (_funcApplyCondition != null)
            {
                return _funcApplyCondition(business, condition, out result);
            }
            else
            {
                // An out parameter must be set on every path; without a delegate, both result and
                // the return value are false.
                result = false;
                return false;
            }
        }

        public bool ConvertVariable(Business business, VariablePrompt varp)
        {
            if (_funcConvertVariable != null)
            {
                return _funcConvertVariable(business, varp);
            }
            else
            {
                return false;
            }
        }

        public string SelectPrompt(string key, string lang, string talker)
        {
            if (_funcSelectPrompt != null)
            {
                return _funcSelectPrompt(key, lang, talker);
            }
            else
            {
                // This null also becomes the ResolvedKey of every prompt during NormalizeSound
                // when no delegate exists.
                return null;
            }
        }

        public bool ReleaveScript(LanguageSet langset)
        {
            if (_funcReleaveScript != null)
            {
                return _funcReleaveScript(langset);
            }
            else
            {
                return false;
            }
        }

        public List<string> ReleaveScript(string xml, string language)
        {
            if (_funcReleaveScript2 != null)
            {
                return _funcReleaveScript2(xml, language);
            }
            else
            {
                // Returns null, not an empty list, when no delegate exists.
                return null;
            }
        }

        public bool ReleaveScript(LanguageSet langset, Action<int, string> callback)
        {
            if (_funcReleaveScript3 != null)
            {
                return _funcReleaveScript3(langset, callback);
            }
            else
            {
                return false;
            }
        }

        public bool OutputAddQueue(ScriptPlayInfo[] spi)
        {
            if (_funcOutputAddQueue != null)
            {
                return _funcOutputAddQueue(spi);
            }
            else
            {
                return false;
            }
        }

        public bool OutputCancel(int lineIndex, OutputCancelMode mode)
        {
            if (_funcOutputCancel != null)
            {
                return _funcOutputCancel(lineIndex, mode);
            }
            else
            {
                return false;
            }
        }

        public void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError)
        {
            if (_funcOutputSoundFiles != null)
            {
                // Normalization runs only when an output delegate exists, and it changes the
                // script in place before the output call.
                NormalizeSound(spi.FixedScript, spi.Business, cbkError);

                // The caller's error callback is used only for the duplicate check above; the
                // delegate receives null in its place.
                _funcOutputSoundFiles(spi, parameters, cbkAction, null);
            }
        }

        /// <summary>
        /// Prepares a script for output in three passes, in order. First it converts every
        /// VariablePrompt anywhere in the tree using the script's business. Then it stores a
        /// resolved key on every Prompt. Finally it expands each top-level LanguageSet to collect
        /// the keys reported per index.
        /// </summary>
        private void NormalizeSound(Script scr, Business business, Action<string, List<string>> cbkError)
        {
            foreach (var vp in scr.EnumDescendants().OfType<VariablePrompt>())
            {
                // The conversion result is ignored, so a failed conversion does not stop the
                // remaining prompts or passes.
                ConvertVariable(business, vp);
            }

            foreach (var p in scr.EnumDescendants().OfType<Prompt>())
            {
                // Language and talker come from each prompt itself, so prompts in different
                // languages resolve separately.
                p.ResolvedKey = SelectPrompt(p.Key, p.Language, p.Talker);
            }

            // Only direct SubItems are scanned here, not all descendants as in the two passes
            // above.
            foreach (var lang in scr.SubItems.OfType<LanguageSet>())
            {
                // Created fresh per language, so an index is compared only with keys from the same
                // LanguageSet.
                var vpPos = new Dictionary<int, List<string>>();

                // Only entries the callback has added by the time ReleaveScript returns are
                // checked below.
                ReleaveScript(lang, (index, key) =>
                {
                    if (!vpPos.ContainsKey(index))
                    {
                        vpPos[index] = new List<string>();
                    }

                    vpPos[index].Add(key);
                });

                if (cbkError != null)
                {
                    // Example: callbacks (0,a), (1,b), (1,c) leave {0:[a], 1:[b,c]}; only index 1
                    // has more than one key, so cbkError is called once with the language and
                    // [b,c].
                    vpPos
                        .Where(elm => elm.Value.Count > 1)
                        .ToList()
                        .ForEach(elm =>
                        {
                            cbkError(lang.Language, elm.Value);
                        });
                }
            }
        }

        public Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints)
        {
            if(_funcEnumVariableParams != null)
            {

                return _funcEnumVariableParams(hints);
            } else
            {
                // Null rather than an empty dictionary when no delegate exists; hints is otherwise
                // passed through unchanged.
                return null;
            }
        }
    }
}
