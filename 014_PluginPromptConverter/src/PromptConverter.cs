/*
 * Turns script variables into playable prompt sequences for Japanese, English, Chinese and Korean.
 * Initialize reads Dictionary.xml into two maps keyed "key-lang": one holds TTS markup and the
 * other recorded-prompt keys. Convert picks a path by hint: time values go to a per-language
 * builder that assembles hour and minute prompts from key patterns; variables with a
 * recorded-prompt entry use that prompt; numeric hints build digit markup; anything else becomes
 * TTS from the dictionary or the raw text. On success, each path replaces the VariablePrompt's
 * RealPrompts and RealText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace Plugin.PromptConverter
{
    public class PromptConverter : IPromptConverter, IDisposable
    {
        #region field
        private bool _isInitialized;
        private bool _isDisposed;

        /// <summary>
        /// Maps "key-lang", for example "k-en", to the inner XML of its dictionary element, which
        /// is used as TTS markup.
        /// </summary>
        private Dictionary<string, string> _convDic = new Dictionary<string, string>();
        /// <summary>
        /// Maps the same "key-lang" form to the promptkey attribute; an entry here makes Convert
        /// use a recorded prompt instead of TTS.
        /// </summary>
        private Dictionary<string, string> _promptDic = new Dictionary<string, string>();
        /// <summary>
        /// Returned as-is by Languages; the time branch of Convert handles exactly these four
        /// codes, compared in lower case.
        /// </summary>
        private string[] _languages = { "ja" ,"en", "zh", "ko"  };
        #endregion

        #region property
        /// <summary>
        /// 初期化済み
        /// </summary>
        public bool IsInitialized { get { return _isInitialized; } }
        #endregion

        #region method
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Loading is skipped when the file is absent, and any error while loading is
            // swallowed, keeping the entries added before it. Either way the converter is marked
            // initialized, so an empty dictionary is a valid state.
            string filePath = Constz.File.DictionaryXml;
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePath);

                    // Every element child of the root is taken as an entry; only "key", "lang",
                    // "promptkey" and the inner markup are read.
                    foreach (XmlElement ttsElm in xmlDoc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        // A missing attribute reads as an empty string, so an element without lang
                        // yields a key such as "k-", which only a lookup with an empty language
                        // matches.
                        string key = ttsElm.GetAttribute("key") + "-" + ttsElm.GetAttribute("lang");
                        string tts = ttsElm.InnerXml;

                        // The first element for a key wins; later duplicates are ignored rather
                        // than making Dictionary.Add throw.
                        if (!_convDic.Keys.Contains(key))
                        {
                            _convDic.Add(key, tts);
                        }

                        // Only a non-empty promptkey is recorded, again first per key. It may come
                        // from a later duplicate element whose markup was ignored.
                        string prompt = ttsElm.GetAttribute("promptkey");
                        if (prompt.Length > 0)
                        {
                            if (!_promptDic.Keys.Contains(key))
                            {
                                _promptDic.Add(key, prompt);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            _isInitialized = true;
        }

        /// <summary>
        /// サポートする言語
        /// </summary>
        public string[] Languages
        {
            get { return _languages; }
        }

        /// <summary>
        /// サポートする言語でTTSに変換する
        /// </summary>
        /// <param name="varp"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool Convert(IXTERIX.Scripting.VariablePrompt varp, params object[] args)
        {
            // Both Key and Hint are required; without them nothing is converted and the caller
            // gets false.
            if (string.IsNullOrEmpty(varp.Key)
                || string.IsNullOrEmpty(varp.Hint)
                )
            {
                return false;
            }

            string[] keys = varp.Key.Split('.');
            string hint = varp.Hint.ToLower();

            // The hint is compared in lower case, so "Time" and "TIME" also take this branch.
            if (hint == "time")
            {
                // A time hint needs a DateTime as the first argument. Otherwise, or for a language
                // outside the four codes, execution falls through to return false.
                if (args.Length > 0 && args[0] is DateTime)
                {

                    DateTime time = (DateTime)args[0];
                    switch (varp.Language.ToLower())
                    {
                        case "ja":
                            return ConvertTimeJapan(varp, time);
                        case "en":
                            return ConvertTimeEnglish(varp, time);
                        case "zh":
                            return ConvertTimeChinese(varp, time);
                        case "ko":
                            return ConvertTimeKorean(varp, time);
                        default:
                            break;
                    }
                }
            }
            else
            {
                // For every other hint, the first argument's string form becomes the variable's
                // text, which the TTS paths speak when no dictionary markup exists.
                varp.Text = args[0].ToString();
                if (varp.Text != null)
                {
                    // The recorded-prompt map is looked up by ParamKey, not Key, joined to the
                    // language in the same way as in Initialize.
                    if (_promptDic.ContainsKey(varp.ParamKey + "-" + varp.Language))
                    {
                        return ConvertPrompt(varp);
                    }
                    else 
                    {
                        // Only the hint "numeric" takes the digit path; any other hint becomes
                        // plain TTS.
                        if (hint == "numeric")
                        {
                            return ConvertTtsNumeric(varp);
                        }
                        else
                        {
                            return ConvertTts(varp);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits Key on dots: the second part selects 12-hour mode with "12h", and the third part
        /// selects a particle (hatsu, no, ni or wo). Example: Key "t.12h.hatsu" at 15:30 adds the
        /// pm prompt, reduces hour to 3 for key datetime.hour.3, and uses key flight...hun-hatsu.30
        /// with the particle appended to the minute text.
        /// </summary>
        private bool ConvertTimeJapan(IXTERIX.Scripting.VariablePrompt varp, DateTime dt)
        {
            string[] keys = varp.Key.Split('.');

            string type = "";
            if (keys.Length > 1)
            {
                type = keys[1];
            }

            string particle = "";
            if (keys.Length > 2)
            {
                particle = keys[2];
            }

            int hour = dt.Hour;
            int minute = dt.Minute;

            ConvertPrompts prompts = new ConvertPrompts();
            string key;
            string text;

            if (type == "12h")
            {
                if (hour < 12)
                {
                    key = string.Format("sys.l.{0}.{1}.datetime.12hour.am", varp.Language, varp.Talker);
                    text = "午前";
                    prompts.AddPrompt(key, text);
                }
                else
                {
                    key = string.Format("sys.l.{0}.{1}.datetime.12hour.pm", varp.Language, varp.Talker);
                    text = "午後";
                    prompts.AddPrompt(key, text);
                    // Afternoon hours are shifted down by 12 before the hour key is built.
                    hour -= 12;
                }
            }

            key = string.Format("sys.l.{0}.{1}.datetime.hour.{2}", varp.Language, varp.Talker, hour);
            text = string.Format("{0}時", hour);
            prompts.AddPrompt(key, text);

            text = string.Format("{0}分", minute);
            // At minute 0 the on-the-hour word replaces the number in the text, but the key still
            // ends in the minute number, .0.
            if(minute == 0)
            {
                text = "ちょうど";
            }

            // A recognised particle selects a flight.* key family and appends the particle to the
            // text; otherwise the plain sys minute key is used with the text unchanged.
            switch (particle)
            {
                case "hatsu":
                    key = string.Format("flight.l.{0}.{1}.datetime.hun-hatsu.{2}", varp.Language, varp.Talker, minute);
                    text += "発";
                    prompts.AddPrompt(key, text);
                    break;
                case "no":
                    key = string.Format("flight.l.{0}.{1}.datetime.hun-no.{2}", varp.Language, varp.Talker, minute);
                    text += "の";
                    prompts.AddPrompt(key, text);
                    break;
                case "ni":
                    key = string.Format("flight.l.{0}.{1}.datetime.hun-ni.{2}", varp.Language, varp.Talker, minute);
                    text += "に";
                    prompts.AddPrompt(key, text);
                    break;
                case "wo":
                    key = string.Format("flight.l.{0}.{1}.datetime.hun-wo.{2}", varp.Language, varp.Talker, minute);
                    text += "を";
                    prompts.AddPrompt(key, text);
                    break;
                default:
                    key = string.Format("sys.l.{0}.{1}.datetime.minute.{2}", varp.Language, varp.Talker, minute);
                    prompts.AddPrompt(key, text);
                    break;
            }

            // This result becomes Convert's return value; on success the variable's earlier
            // prompts are replaced, not appended to.
            if (prompts.RealPrompts.Count > 0)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }


        /// <summary>
        /// Builds an hour prompt, a minute prompt and, in 12-hour mode, a trailing AM/PM prompt.
        /// Traces: 13:05 with "12h" gives "1:", "05 ", "PM ". 00:00 with "12h" gives "12:", "00 ",
        /// "AM ". 14:00 without "12h" gives "14:" and then the 24hour.hundred prompt "00 ".
        /// </summary>
        private bool ConvertTimeEnglish(IXTERIX.Scripting.VariablePrompt varp, DateTime dt)
        {
            string[] keys = varp.Key.Split('.');
            string type = "";
            if (keys.Length > 1)
            {
                type = keys[1];
            }

            int hour = dt.Hour;
            int minute = dt.Minute;

            ConvertPrompts prompts = new ConvertPrompts();
            string key;
            string text;

            // Held back until after the minute, so the AM/PM word comes last.
            string ampmKey = null;
            string ampmText = null;

            if (type == "12h")
            {
                if (hour < 12)
                {
                    ampmKey = string.Format("sys.l.{0}.{1}.datetime.12hour.am", varp.Language, varp.Talker);
                    ampmText = "AM ";
                }
                else
                {
                    ampmKey = string.Format("sys.l.{0}.{1}.datetime.12hour.pm", varp.Language, varp.Talker);
                    ampmText = "PM ";
                    hour -= 12;
                }
                // Both midnight and noon read as 12 on the 12-hour clock.
                if (hour == 0)
                {
                    hour = 12;
                }
            }

            key = string.Format("sys.l.{0}.{1}.datetime.hour.{2}", varp.Language, varp.Talker, hour);
            text = string.Format("{0}:", hour);
            prompts.AddPrompt(key, text);

            // The hundred prompt is used only for whole hours in 24-hour mode; 12-hour mode always
            // uses a numbered minute prompt, including minute.0.
            if (minute == 0 && type != "12h")
            {
                key = string.Format("sys.l.{0}.{1}.datetime.24hour.hundred", varp.Language, varp.Talker);
                text = "00 ";
                prompts.AddPrompt(key, text);
            }
            else
            {
                key = string.Format("sys.l.{0}.{1}.datetime.minute.{2}", varp.Language, varp.Talker, minute);
                // The text pads minutes to two digits, so 5 becomes "05 ", while the key keeps the
                // unpadded number, minute.5.
                text = string.Format("{0:00} ", minute);
                prompts.AddPrompt(key, text);
            }

            if (ampmKey != null && ampmText != null)
            {
                prompts.AddPrompt(ampmKey, ampmText);
            }

            if (prompts.RealPrompts.Count > 0)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Here the second Key part selects a form rather than a clock mode. "eos" uses the
        /// minute.b keys with sentence-final punctuation. "qifei" adds a qifei prompt after a
        /// minute.c prompt. Anything else uses minute.c with wording that the config file can
        /// override.
        /// </summary>
        private bool ConvertTimeChinese(IXTERIX.Scripting.VariablePrompt varp, DateTime dt)
        {
            string[] keys = varp.Key.Split('.');
            string type = "";
            if (keys.Length > 1)
            {
                type = keys[1];
            }

            int hour = dt.Hour;
            int minute = dt.Minute;

            ConvertPrompts prompts = new ConvertPrompts();
            string key;
            string text;

            key = string.Format("sys.l.{0}.{1}.datetime.hour.{2}", varp.Language, varp.Talker, hour);
            string hourPost = "点";
            // An hour suffix configured under zh/hour/post replaces the built-in one; a blank or
            // missing setting keeps the default.
            string timePost = Settings.GetSettings().GetTimeOption("zh", "hour", "post", "");
            if (!string.IsNullOrWhiteSpace(timePost))
            {
                hourPost = timePost;
            }
            text = string.Format("{0}{1}", hour, hourPost);
            prompts.AddPrompt(key, text);

            switch (type)
            {
                case "eos":
                    key = string.Format("sys.l.{0}.{1}.datetime.minute.b.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0:00}。", minute);
                    prompts.AddPrompt(key, text);
                    break;
                case "qifei":
                    key = string.Format("sys.l.{0}.{1}.datetime.minute.c.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0:00}", minute);
                    prompts.AddPrompt(key, text);

                    key = string.Format("sys.l.{0}.{1}.datetime.qifei", varp.Language, varp.Talker);
                    text = string.Format("起飞，", minute);
                    prompts.AddPrompt(key, text);
                    break;
                default:
                    if (minute >= 0) 
                    {
                        // Leaving text null means no minute prompt is added.
                        text = null;
                        if (minute == 0)
                        {
                            // At minute 0, a configured zh/min/just value replaces the built-in
                            // word. If that value equals the minute suffix character, text stays
                            // null and only the hour prompt is spoken. With no setting, the
                            // built-in word is used.
                            string minPost = Settings.GetSettings().GetTimeOption("zh", "min", "just", "");
                            if (!string.IsNullOrWhiteSpace(minPost))
                            {
                                if (minPost != "分")
                                {
                                    text = minPost;
                                }
                            }
                            else 
                            {
                                text = "整";
                            }
                        }
                        else
                        {
                            text = string.Format("{0:00}分", minute);
                            // Minute 30 follows the same rules with the zh/min/half setting; other
                            // minutes keep the padded form, so 7 gives "07" plus the suffix.
                            if (minute == 30)
                            {
                                string minHalf = Settings.GetSettings().GetTimeOption("zh", "min", "half", "");
                                if (!string.IsNullOrWhiteSpace(minHalf))
                                {
                                    if (minHalf != "分")
                                    {
                                        text = minHalf;
                                    }
                                }
                                else 
                                {
                                    text = "半";
                                }
                            }
                        }
                        if(!string.IsNullOrWhiteSpace(text))
                        {
                            key = string.Format("sys.l.{0}.{1}.datetime.minute.c.{2}", varp.Language, varp.Talker, minute);
                            prompts.AddPrompt(key, text);
                        }
                    }
                    break;
            }

            if (prompts.RealPrompts.Count > 0)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }


        /// <summary>
        /// Adds one hour prompt and then one minute prompt. The second Key part (ni, hatsu, wo or
        /// none) chooses the key family (bune, bundal, bunel or bun) and the text ending. At minute
        /// 0 each form swaps the number for an on-the-hour word, while the key still ends in .0.
        /// </summary>
        private bool ConvertTimeKorean(IXTERIX.Scripting.VariablePrompt varp, DateTime dt)
        {
            string[] keys = varp.Key.Split('.');
            string type = "";
            if (keys.Length > 1)
            {
                type = keys[1];
            }

            int hour = dt.Hour;
            int minute = dt.Minute;

            ConvertPrompts prompts = new ConvertPrompts();
            string key;
            string text;

            key = string.Format("sys.l.{0}.{1}.datetime.hour.{2}", varp.Language, varp.Talker, hour);
            text = string.Format("{0}시 ",hour);
            prompts.AddPrompt(key, text);

            switch (type)
            {
                case "ni":
                    key = string.Format("sys.l.{0}.{1}.datetime.bune.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0}분에 ", minute);
                    if (minute == 0)
                    {
                        text = "정각에 ";
                    }
                    prompts.AddPrompt(key, text);
                    break;
                case "hatsu":
                    key = string.Format("sys.l.{0}.{1}.datetime.bundal.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0}분발 ", minute);
                    if (minute == 0)
                    {
                        text = "정각발 ";
                    }
                    prompts.AddPrompt(key, text);
                    break;
                case "wo":
                    key = string.Format("sys.l.{0}.{1}.datetime.bunel.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0}분을 ", minute);
                    if (minute == 0)
                    {
                        text = "정각을 ";
                    }
                    prompts.AddPrompt(key, text);
                    break;
                default:
                    key = string.Format("sys.l.{0}.{1}.datetime.bun.{2}", varp.Language, varp.Talker, minute);
                    text = string.Format("{0}분", minute);
                    if (minute == 0)
                    {
                        text = " 정각 ";
                    }
                    prompts.AddPrompt(key, text);
                    break;
            }

            if (prompts.RealPrompts.Count > 0)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Emits one recorded prompt: its key is the dictionary's promptkey, its text is the
        /// entry's markup, and it is tagged with the variable's language. It fails when the markup
        /// for ParamKey-Language is empty.
        /// </summary>
        private bool ConvertPrompt(IXTERIX.Scripting.VariablePrompt varp)
        {
            ConvertPrompts prompts = new ConvertPrompts();
            string _vtml;
            if (!HasDictionary(varp.ParamKey, varp.Language, out _vtml))
            {
                return false;
            }

            string key = varp.ParamKey + "-" + varp.Language;
            // Both lookups succeed: the caller checked _promptDic for this key, and HasDictionary
            // confirmed a non-empty markup entry.
            prompts.AddPrompt(_promptDic[key], _convDic[key], varp.Language);

            if (prompts.RealPrompts.Count > 0)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }

        private bool ConvertTts(IXTERIX.Scripting.VariablePrompt varp)
        {
            ConvertPrompts prompts = ConvertTts(varp.ParamKey, varp.Language, varp.Talker, varp.Text);
            if (prompts != null)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Chooses the TTS source: the dictionary markup for paramKey-lang when it is non-empty,
        /// otherwise defaultText as given.
        /// </summary>
        private ConvertPrompts ConvertTts(string paramKey, string lang, string talker, string defaultText)
        {
            ConvertPrompts prompts = new ConvertPrompts();

            string _vtml;
            if (!HasDictionary(paramKey, lang, out _vtml))
            {
                _vtml = defaultText;
            }

            prompts.AddTts(_vtml, lang, talker);

            if (prompts.RealPrompts.Count > 0)
            {
                return prompts;
            }

            return null;
        }

        /// <summary>
        /// Digit formatting for this path comes from the variable's Flat and Digit values.
        /// </summary>
        private bool ConvertTtsNumeric(IXTERIX.Scripting.VariablePrompt varp)
        {
            ConvertPrompts prompts = ConvertNum(
                varp.Language, varp.Flat, varp.Digit, varp.Talker, varp.Text
            );
            if (prompts != null)
            {
                varp.RealPrompts.Clear();
                varp.RealPrompts.AddRange(prompts.RealPrompts);
                varp.RealText = prompts.RealText;

                return true;
            }
            return false;
        }


        /// <summary>
        /// When flat is exactly "true", the number is zero-padded to the digit count and wrapped so
        /// it is read digit by digit. Example: text "7" with digit "3" becomes "007". That value
        /// gets a ^^ prefix for ja, a slow digit say-as tag for ko, and a digits say-as tag for en
        /// and zh; other languages get the padded number alone.
        /// </summary>
        private ConvertPrompts ConvertNum(string lang, string flat, string digit, string talker, string defaultText)
        {
            ConvertPrompts prompts = new ConvertPrompts();
            string key;

            if (flat == "true")
            {
                // digit must parse as an integer; a count no larger than the text's length leaves
                // the text unchanged.
                defaultText = defaultText.PadLeft(System.Convert.ToInt32(digit), '0');
                switch (lang)
                {
                    case "ja":
                        key = string.Format("^^{0}", defaultText);
                        break;
                    case "ko":
                        key = string.Format("<vtml_sayas interpret-as=\"vtml:number\" format=\"digit\" detail=\"slow\" pausetime=\"500\">{0}</vtml_sayas>", defaultText);
                        break;
                    case "en":
                    case "zh":
                        key = string.Format("<vtml_sayas interpret-as=\"vxml:digits\" >{0}</vtml_sayas >", defaultText);
                        break;
                    default:
                        key = defaultText;
                        break;
                }
            }
            else
            {
                // Non-flat numbers pass through unchanged, except that Japanese 110 is given a
                // substitution alias for its reading.
                if (defaultText == "110" && lang == "ja")
                {
                    defaultText = "<vtml_sub alias=\"百十\">110</vtml_sub>";
                }
                key = defaultText;
            }

            prompts.AddTts(key, lang, talker);

            if (prompts.RealPrompts.Count > 0)
            {
                return prompts;
            }

            return null;
        }

        /// <summary>
        /// Returns the markup for key-language through _vtml, or an empty string when there is
        /// none. An entry stored with empty inner XML therefore counts as missing.
        /// </summary>
        private bool HasDictionary(string key, string language, out string _vtml)
        {
            _vtml = "";
            string langKey = key + "-" + language;

            if (_convDic.Keys.Contains(langKey))
            {
                _vtml = _convDic[langKey];
            }

            return (!string.IsNullOrEmpty(_vtml));
        }

        /// <summary>
        /// サポートしていない言語(日本語)でTTSに変換する(ログ NOTAM PIREP等)
        /// </summary>
        /// <param name="paramKey"></param>
        /// <param name="defaultText"></param>
        /// <returns></returns>
        public string Convert(string paramKey, string defaultText)
        {
            // Serves callers outside the variable pipeline: it always uses Japanese with an empty
            // talker and returns only the combined text, or an empty string if nothing was
            // produced.
            ConvertPrompts prompts = ConvertTts(paramKey, "ja",  "" ,defaultText);
            if (prompts != null)
            {
                return prompts.RealText;
            }
            return "";
        }

        /// <summary>
        /// Only the first call has an effect: it clears the markup map. Afterwards, TTS falls back
        /// to the supplied text, and recorded-prompt conversions return false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _convDic.Clear();
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }
}
