/*
 * Loads the speech engines described by the settings file and speaks text into files with the
 * engine that best fits a requested language and talker. Initialize must run first: it fills in
 * talkers and ISO codes from per-speaker settings and keeps one filled engine info per speaker. It
 * also refuses to load outside a 32-bit process and applies per-speaker values and per-language
 * user dictionaries. CanSpeak and Speak share CalcSupportEngine, which scores every engine once
 * per language and talker pair and caches the score and the winner. CalcInfo orders the
 * candidates, and Dispose releases every engine.
 */
using IXTERIX.Broadcasting;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Util;
using IXTERIX.Language;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Plugin.TextSpeech.VoiceText
{
    public class TtsOperator : ITextSpeech, IDisposable
    {
        /// <summary>
        /// Set only after all engines have been created; it guards Initialize against running
        /// twice.
        /// </summary>
        bool _isInitialized;
        /// <summary>
        /// True only during a Speak call and reset in its finally block.
        /// </summary>
        bool _isBusy;
        VoiceTextSetting _setting;
        private readonly List<Engine> _engines = new List<Engine>();
        /// <summary>
        /// Winning engine for each (language, talker) pair; an entry exists only when the best
        /// score is above zero.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, Engine> _cachedEngine = new Dictionary<Tuple<string, string>, Engine>();
        /// <summary>
        /// Best score for each pair, cached even when it is 0 so failed lookups are not recomputed;
        /// nothing is cached while no engines are loaded.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, int> _cachedScore = new Dictionary<Tuple<string, string>, int>();
        TagList _tags;

        public TtsOperator()
        {
            _tags = new TagList(this.GetType().FullName);
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        public string Name
        {
            get { return "VoiceText"; }
        }

        public List<Engine> Engines
        {
            get { return _engines; }
        }

        public void Initialize()
        {
            if (_isInitialized) { return; }

            string tag = _tags["Initialize"];

            try
            {
                _setting = VoiceTextSetting.FromFile(Constz.File.VoiceTextSetting);
                EngineInfoCollection allEnignInfo = Engine.GetAllVoiceTextEngineInfos();
                // For speakers listed in the settings, the talker always comes from the settings,
                // while the ISO code is filled in only when the engine did not report one; an info
                // left without one is logged as a warning.
                allEnignInfo.ForEach(elm =>
                {
                    if (_setting.PerSpeaker.ContainsKey(elm.Speaker))
                    {
                        var perSpeaker = _setting.PerSpeaker[elm.Speaker];
                        elm.Talker = perSpeaker.Talker;
                        if (elm.IsoCode == null)
                        {
                            elm.IsoCode = perSpeaker.ISOCode;
                            if (elm.IsoCode == null)
                            {
                                // The exception is thrown and caught at once, so it is only logged
                                // and loading continues.
                                try {
                                    throw new ParamException(LogLevel.Warning, 500200, string.Format("VoiceTextエンジン中、話者「{0}」サンプリング「{1}」のISOCodeが不明です。ロード対象から除外されます。設定ファイルに記述がありません。", elm.Speaker, elm.Sampling ), "isocode", "");
                                }
                                catch(BaseException be)
                                {
                                    Log.WriteException(be);
                                }
                            }
                        }
                    }
                });
                EngineInfoCollection dictEngineInfo = new EngineInfoCollection();
                // After sorting, the first info with IsFilled set wins for each speaker, and later
                // infos for the same speaker are dropped.
                allEnignInfo.Sort();
                List<string> englishSpeakers = new List<string>();
                foreach (EngineInfo info in allEnignInfo)
                {
                    if (!englishSpeakers.Contains(info.Speaker) && info.IsFilled)
                    {
                        dictEngineInfo.Add(info);
                        englishSpeakers.Add(info.Speaker);
                    }
                }

                // Checked after the infos are prepared but before any engine is created; in a
                // 64-bit process the throw leaves _isInitialized false.
                if (IntPtr.Size != 4)
                {
                    // 64bitモードの場合
                    // CPUがIntel系でなくてもエラーになるor過剰に発声するらしいので、ロード自体とめとく。
                    throw new IXTERIX.Exceptions.RuntimeException(LogLevel.Error, 500201, "32bitモードでないため、VoiceTextはロードされません。");
                }

                foreach (EngineInfo eInfo in dictEngineInfo)
                {
                    // Engine.Create may return null, and that info is then skipped silently.
                    Engine engine = Engine.Create(eInfo, IntPtr.Zero);
                    if (engine != null)
                    {
                        if (_setting.PerSpeaker.ContainsKey(eInfo.Speaker))
                        {
                            var perSpeaker = _setting.PerSpeaker[eInfo.Speaker];
                            // Settings override the engine defaults only where a value is present;
                            // the range warnings below report the configured value beside the
                            // value the engine holds after the assignment.
                            engine.Pitch.Value = perSpeaker.Pitch.GetValueOrDefault(engine.Pitch.Value);
                            engine.Speed.Value = perSpeaker.Speed.GetValueOrDefault(engine.Speed.Value);
                            engine.Volume.Value = perSpeaker.Volume.GetValueOrDefault(engine.Volume.Value);
                            engine.PauseSentence.Value = perSpeaker.PauseSentence.GetValueOrDefault(engine.PauseSentence.Value);
                            engine.PauseComma.Value = perSpeaker.PauseComma.GetValueOrDefault(engine.PauseComma.Value);

                            if (perSpeaker.Pitch.HasValue && !engine.Pitch.IsInRange(perSpeaker.Pitch.Value))
                            {
                                IXTERIX.Logs.Log.WriteEntry(tag, string.Format("VoiceTextSetting.xmlのパラメータ「{0}/Pitch={1}」が範囲外です。「{2}」に設定しました。", eInfo.Speaker, perSpeaker.Pitch.Value, engine.Pitch.Value), LogLevel.Warning);
                            }
                            if (perSpeaker.Speed.HasValue && !engine.Speed.IsInRange(perSpeaker.Speed.Value))
                            {
                                IXTERIX.Logs.Log.WriteEntry(tag, string.Format("VoiceTextSetting.xmlのパラメータ「{0}/Speed={1}」が範囲外です。「{2}」に設定しました。", eInfo.Speaker, perSpeaker.Speed.Value, engine.Speed.Value), LogLevel.Warning);
                            }
                            if (perSpeaker.Volume.HasValue && !engine.Volume.IsInRange(perSpeaker.Volume.Value))
                            {
                                IXTERIX.Logs.Log.WriteEntry(tag, string.Format("VoiceTextSetting.xmlのパラメータ「{0}/Volume={1}」が範囲外です。「{2}」に設定しました。", eInfo.Speaker, perSpeaker.Volume.Value, engine.Volume.Value), LogLevel.Warning);
                            }
                            if (perSpeaker.PauseSentence.HasValue && !engine.PauseSentence.IsInRange(perSpeaker.PauseSentence.Value))
                            {
                                IXTERIX.Logs.Log.WriteEntry(tag, string.Format("VoiceTextSetting.xmlのパラメータ「{0}/PauseSentence={1}」が範囲外です。「{2}」に設定しました。", eInfo.Speaker, perSpeaker.PauseSentence.Value, engine.PauseSentence.Value), LogLevel.Warning);
                            }
                            if (perSpeaker.PauseComma.HasValue && !engine.PauseComma.IsInRange(perSpeaker.PauseComma.Value))
                            {
                                IXTERIX.Logs.Log.WriteEntry(tag, string.Format("VoiceTextSetting.xmlのパラメータ「{0}/PauseComma={1}」が範囲外です。「{2}」に設定しました。", eInfo.Speaker, perSpeaker.PauseComma.Value, engine.PauseComma.Value), LogLevel.Warning);
                            }
                        }
                        // The engine joins the list before its own Initialize call and before user
                        // dictionaries are loaded for its ISO code.
                        _engines.Add(engine);
                        engine.Initialize();

                        // 個別設定できるようにしたいので、ここで辞書を登録しとく
                        if (_setting.PerLang.ContainsKey(eInfo.IsoCode))
                        {
                            foreach (var userDic in _setting.PerLang[eInfo.IsoCode].UserDics)
                            {
                                // The third argument is true only for a dictionary whose key
                                // equals "userdefaultdic" ignoring case.
                                engine.LoadUserDictionary(userDic.Key, userDic.Value, userDic.Key.ToLower() == "userdefaultdic");
                            }
                        }
                    }
                }
                _isInitialized = true;
            }
            catch( BaseException be)
            {
                // A BaseException is only logged and leaves the operator uninitialized; any other
                // exception is rethrown wrapped in UnknownException.
                Log.WriteException(be);
            }
            catch (Exception e)
            {
                throw new UnknownException(LogLevel.Error, 500202, "TTSオペレーター初期化中に未定義のエラーが発生しました。", e);
            }
        }

        /// <summary>
        /// Returns the best score for the pair: 2 for a resolved language match or 1 for a fallback
        /// match, plus 20 or 10 for a talker match, so at most 22. An empty language or no loaded
        /// engines gives 0.
        /// </summary>
        public int CanSpeak(string langage, string talker)
        {
            if(string.IsNullOrEmpty(langage)){ return 0; }

            var key = new Tuple<string, string>(langage, talker);
            CalcSupportEngine(key);
            if(_cachedScore.ContainsKey(key))
            {
                return _cachedScore[key];
            }
            return 0;
        }
        private void CalcSupportEngine(Tuple<string, string> key)
        {
            if(_cachedScore.ContainsKey(key)){ return; }
            if(_engines.Count == 0){return;}

            List<CalcInfo> scores = new List<CalcInfo>();
            foreach (var engine in _engines)
            {
                scores.Add(new CalcInfo(engine.Info));
            }
            // Resolver.Resolve supplies the accepted ISO codes and a fallback for the requested
            // language; both are compared ignoring case.
            ResolvedLangageInfo resolvedLang = Resolver.Resolve(key.Item1);

            // 言語系の一致で判定
            foreach(var info in scores)
            {
                if(resolvedLang.Resolved.Contains(info.EngineInfo.IsoCode, StringComparer.OrdinalIgnoreCase))
                {
                    info.Score += 2;
                }
                else if(string.Equals(resolvedLang.FallBack, info.EngineInfo.IsoCode, StringComparison.OrdinalIgnoreCase))
                {
                    info.Score += 1;
                }
            }

            // 話者一致とワイルドカード検索
            foreach(var info in scores)
            {
                // Talker matching adds only to engines whose language already matched, so a talker
                // alone never selects an engine.
                if (info.Score != 0)
                {
                    // An empty requested talker or an exact match scores 20.
                    if (string.IsNullOrEmpty(key.Item2) || string.Equals(key.Item2, info.EngineInfo.Talker))
                    {
                        info.Score += 20;
                    }
                    else
                    {
                        // A trailing * turns the rest into a prefix, so "ab*" scores 20 for talker
                        // "abc". Every * is removed from the prefix, and a match skips the
                        // partial-prefix check.
                        if (key.Item2.EndsWith("*"))
                        {
                            // ワイルドカード検索
                            var wildCardTalker = key.Item2.Replace("*", "");
                            if (info.EngineInfo.Talker.StartsWith(wildCardTalker))
                            {
                                info.Score += 20;
                                continue;
                            }
                        }
                        // Otherwise any shared prefix of one character or more, shorter than the
                        // requested talker, scores 10; for example, request "A1" against talker
                        // "A2" matches on "A".
                        for (int i = key.Item2.Length - 1; i > 0; i--)
                        {
                            if (info.EngineInfo.Talker.StartsWith(key.Item2.Substring(0, i)))
                            {
                                info.Score += 10;
                                break;
                            }
                        }
                    }
                }
            }

            // CalcInfo sorts by descending score, so scores[0] is the best candidate; the list is
            // not empty here because at least one engine exists.
            scores.Sort();
            _cachedScore.Add(key, scores[0].Score);
            if(scores[0].Score > 0)
            {
                var engineInfo = scores[0].EngineInfo;
                // 見つからないことはないが　というかあったら困るが
                foreach (var engine in _engines)
                {
                    if (engineInfo == engine.Info)
                    {
                        _cachedEngine.Add(key, engine);
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// Writes speech for text to filePath with the cached engine for the pair; returns false
        /// for an empty language, no suitable engine, or any exception.
        /// </summary>
        public bool Speak(string langage, string talker, string text, string filePath, Dictionary<string, string> addparams)
        {
            if(string.IsNullOrEmpty(langage)){return false;}

            try
            {
                _isBusy = true;
                var key = new Tuple<string, string>(langage, talker);
                CalcSupportEngine(key);
                if(_cachedEngine.ContainsKey(key))
                {
                    string dic = null;
                    // addparams may be null; its optional "dic" entry goes to TextToFile and stays
                    // null when absent.
                    addparams?.TryGetValue("dic", out dic);
                    _cachedEngine[key].TextToFile(text, filePath, dic);
                    return true;
                }
                return false;
            }
            catch( Exception e)
            {
                // Only a BaseException is logged; other exceptions are swallowed with the same
                // false result.
                if(e is BaseException)
                {
                    Log.WriteException(e as BaseException);
                }
                return false;
            }
            finally
            {
                _isBusy = false;
            }
        }

        private bool _isDisposed;

        /// <summary>
        /// Disposes and clears the engines once; with disposing false nothing is released, and
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    foreach (Engine engine in _engines)
                    {
                        engine.Dispose();
                    }
                    _engines.Clear();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// One scoring candidate for each loaded engine's info.
    /// </summary>
    internal class CalcInfo : IComparable<CalcInfo>
    {
        public readonly EngineInfo EngineInfo;
        /// <summary>
        /// A byte is enough, since the score never exceeds 22.
        /// </summary>
        public byte Score { get; set; }

        public CalcInfo(EngineInfo engineInfo)
        {
            EngineInfo = engineInfo;
        }

        /// <summary>
        /// Orders by Score descending, then SamplingRate descending, then Talker ascending by
        /// string.Compare; a null other sorts after this one.
        /// </summary>
        public int CompareTo(CalcInfo other)
        {
            if(other == null){return -1;}
            if(this.Score != other.Score)
            {
                return -(this.Score.CompareTo(other.Score));
            }
            // SamplingRateが高い方が優先
            var temp = -(this.EngineInfo.SamplingRate.CompareTo(other.EngineInfo.SamplingRate));
            if(temp != 0){ return temp; }
            return string.Compare(this.EngineInfo.Talker, other.EngineInfo.Talker);
        }
    }
}
