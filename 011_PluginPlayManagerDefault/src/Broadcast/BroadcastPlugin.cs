/*
 * Runs remotely requested script broadcasts, keyed by line index. A binary Play message formats
 * each script, queues start-of-broadcast text logging, hands the scripts to the play-manager
 * host's output queue and records them in _playInfos. When the host reports a play's end,
 * OnScriptPlayEnd either sets a NextPlay time for another repeat or finishes the session.
 * ClockTick resubmits due repeats and starts the hourly-style log cleanup. Stop requests go
 * through _stoppings, which both OnScriptPlayEnd and remote clients read. Initialize must run
 * before Play or FadeOut messages, because it creates the serial queue and the fadeout publisher.
 */
namespace Plugin.PlayManager.Default.Broadcast
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Dispatch;
    using IXTERIX;
    using IXTERIX.Broadcasting;
    using IXTERIX.Common;
    using IXTERIX.Events;
    using IXTERIX.Extensions;
    using IXTERIX.Logs;
    using IXTERIX.Net;
    using IXTERIX.Net.Tcp.Events;
    using IXTERIX.Plugin;
    using IXTERIX.PubSub;
    using IXTERIX.Scripting;
    using IXTERIX.Text;

    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IPlayManagerServer, IRemotingServer, IClockSupport, ISubscriber<bool>
    {
        public event EventHandler<NowPlayingEventArgs> NowPlayingChanged;
        public event EventHandler<NowPlayingEventArgs> PlayStopped;
        public event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;
        public event EventHandler<ScriptPlayEventArgs> ScriptPlaySessionEnd;
        public bool IsInitialized
        {
            get { return this._isInitialized; }
        }
        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool Allways
        {
            get { return false; }
        }
        private IBroadcastPluginHost _host;
        private IRemotingServerHost _remoteHost;
        private IPlayManagerServerHost _playHost;
        private IPublisher<bool> _fadeoutPub;
        /// <summary>
        /// Filled in Initialize from the last saved language, repeat and interval settings.
        /// </summary>
        private List<String> _selectedLanguages = new List<String>();
        private int _selectedRepeatCount;
        private int _selectedInterval;
        /// <summary>
        /// Starts at tick zero, whose Minute is 0. The first ClockTick therefore triggers a log
        /// cleanup unless its minute is also 0, in which case cleanup waits for the next minute
        /// change.
        /// </summary>
        private DateTime _lastLogCheckTime = new DateTime(0);
    
        /// <summary>
        /// Active sessions, keyed by the LineIndex of the first ScriptPlayInfo. Element [0] carries
        /// the NextPlay, Repeat and Interval values that drive repeats. An entry lives from an
        /// accepted Play until OnScriptPlayEnd or StopPlaying removes it.
        /// </summary>
        private ConcurrentDictionary<int, ScriptPlayInfo[]> _playInfos = new ConcurrentDictionary<int, ScriptPlayInfo[]>();
        /// <summary>
        /// Line indexes with a pending stop. A true value means an immediate or partway cancel, and
        /// false means the cancel waits for the body to end. The presence of a key alone stops
        /// further repeats in OnScriptPlayEnd.
        /// </summary>
        private ConcurrentDictionary<int, bool> _stoppings = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Signal time of the previous tick, used to detect a jump in the OS clock.
        /// </summary>
        private DateTime? _lastClock;
        private bool _isInitialized;
        private TagList _tags;
        /// <summary>
        /// Static, so the configured-folder check result is shared by all instances. It starts as
        /// BeforeCheck, the enum's default value.
        /// </summary>
        private static AccessCheck _accessCheck;
        /// <summary>
        /// Created in Initialize. Text-log writes are handed to it through DispatchAsync instead of
        /// running on the calling thread.
        /// </summary>
        private SerialQueue _squeue;
        /// <summary>
        /// Last fadeout state, from either the pub/sub topic or a FadeOut message. It is reported
        /// back on ListenFadeOut.
        /// </summary>
        private bool _fadeoutCache = false;
        /// <summary>
        /// Exception messages RefreshLogFolder has already logged, so each distinct message is
        /// logged once per instance.
        /// </summary>
        private List<string> _errorloglist = new List<string>();
        /// <summary>
        /// Subfolder names that RefreshLogFolder cleans. These are the same keys WriteScriptText
        /// writes into.
        /// </summary>
        private List<string> _keylist = new List<string>()
        {
            "CSV_PERDAY", "LOG_PERDAY", "CSV_ONESHOT", "LOG_ONESHOT"
        };

        public BroadcastPlugin() {
            // The tag list is built from the type's full name and supplies the Log tags used in
            // ClockTick, RefreshLogFolder and StopPlaying.
            this._tags = new TagList(new string[] {this.GetType().FullName});
        }

        public void Release(IBroadcastPluginHost host)
        {
            this._host = host;
        }

        public void Prepare()
        {
            
        }

        /// <summary>
        /// Restores the last selections and joins the "fadeout" topic with this instance as
        /// subscriber, so Receive gets the published values. The serial queue created here is
        /// needed by every Play and by WriteScriptAtEnd.
        /// </summary>
        public void Initialize()
        {
            this._selectedLanguages.AddRange(Settings.LastLanguages.Value);
            this._selectedRepeatCount = Settings.LastRepeat.Value;
            this._selectedInterval = Settings.LastInterval.Value;
            this._fadeoutPub = PubSubCenter.Join<bool>("fadeout", this);
            this._squeue = new SerialQueue();
            this._isInitialized = true;
        }

        public void Activate()
        {
        }

        /// <summary>
        /// Keeps the host and subscribes to its end, change and language events. These are how
        /// finished and changed plays reach this plugin.
        /// </summary>
        public void Release(IPlayManagerServerHost playManagerServerHostProxy)
        {
            this._playHost = playManagerServerHostProxy;
            this._playHost.ScriptPlayEnd += this.PlayHost_ScriptPlayEnd;
            this._playHost.ScriptPlayChange += this.PlayHost_ScriptPlayChange;
            this._playHost.LanguageSetBeforePlay += this.PlayHost_LanguageSetBeforePlay;
        }

        private void PlayHost_LanguageSetBeforePlay(object sender, LanguageQueryEventArgs e)
        {
        }

        private void PlayHost_ScriptPlayEnd(object sender, ScriptPlayEventArgs e)
        {
            this.OnScriptPlayEnd(e.PlayInfo);
        }

        /// <summary>
        /// Builds a fresh dictionary that holds only this play's array, keyed by its first
        /// element's line index. An empty array sends an empty dictionary.
        /// </summary>
        private void PlayHost_ScriptPlayChange(object sender, ScriptPlayEventArgs e)
        {
            var playinfo = new ConcurrentDictionary<int, ScriptPlayInfo[]>();
            if (e.PlayInfo.Count() != 0)
            {
                playinfo[e.PlayInfo[0].LineIndex] = e.PlayInfo;
            }
            this.OnChangePlayScript(playinfo);
        }

        /// <summary>
        /// Ends one pass of a session. The pass fails if any element's CurrentResult is not OK. A
        /// line with no stop pending, Repeat -1 (unbounded) or Repeat above PlayCount, and an OK
        /// result is rescheduled and kept. Otherwise the session is logged as ended, removed,
        /// announced and broadcast.
        /// </summary>
        private void OnScriptPlayEnd(ScriptPlayInfo[] spis)
        {
            if (spis == null) return;
            // The first element holds the shared line index and the repeat settings.
            var _spi = spis[0];
            var li = _spi.LineIndex;

            // 再生結果の判定
            ScriptPlayResult result = ScriptPlayResult.OK;
            foreach (ScriptPlayInfo spi in spis) {
                if (spi.CurrentResult.Result != ScriptPlayResult.OK) {
                    result = ScriptPlayResult.Failure;
                    break;
                }
            }

            //連続再生
            if (!this._stoppings.ContainsKey(li))
            {
                if (_spi.Repeat == -1 ||  _spi.Repeat > _spi.PlayCount)
                {
                    if (result == ScriptPlayResult.OK)
                    {
                        //次の再生時間を
                        _spi.NextPlay = DateTime.Now.AddSeconds(_spi.Interval);
                        int intervalMilliseconds = 0;
                        if (spis.Length > 0) {
                            intervalMilliseconds = spis[spis.Length - 1].ScriptIntervalMilliseconds;
                            _spi.NextPlay = _spi.NextPlay.Value.AddMilliseconds(intervalMilliseconds);
                        }

                        // With both intervals at 0 or below, NextPlay is already now. The method
                        // returns without the ListenPlaying notice, and the next tick resubmits
                        // the play.
                        if (_spi.Interval <= 0 && intervalMilliseconds <= 0) {
                            return;
                        }

                        //ScriptPlayInfo生成イベントを呼んでおく
                        this.OnChangePlayScript(new ConcurrentDictionary<int, ScriptPlayInfo[]>());
                        return;
                    }
                }
            }
            // Passes the ended session to the text logs before removal, so WriteScriptAtEnd still
            // sees its scripts and languages.
            this.WriteScriptAtEnd("放送終了", spis);
            ScriptPlayInfo[] _;
            bool __;
            // Removal comes before the event and status broadcast, so handlers and clients already
            // see the line as gone.
            this._playInfos.TryRemove(li, out _);
            this._stoppings.TryRemove(li, out __);
            //再生終了イベント
            this.ScriptPlaySessionEnd?.Invoke(this, new ScriptPlayEventArgs(spis.ToList()));
            this.OnChangePlayStatus();
        }

        /// <summary>
        /// Runs three jobs in order: clock-jump correction, resubmitting due repeats, and a
        /// once-per-minute-change log cleanup.
        /// </summary>
        public void ClockTick(object sender, TickEventArgs e)
        {
            var tag = this._tags["ClockTick"];

            // 時刻変更検知
            if (this._lastClock != null) {
                // Ticks are expected one second apart. Example: last tick 10:00:00 and signal
                // 10:05:00 give sub = 299 s, which is over 30, so every pending NextPlay is moved
                // to signal time + Interval. The per-script milliseconds are dropped in that
                // reset.
                var sub = e.SignalTime.Subtract(this._lastClock.Value.AddSeconds(1.0));
                if (Math.Abs(sub.TotalSeconds) > 30.0) {
                    // 次の再生予定時刻をリセットする
                    foreach (var kv in this._playInfos)
                    {
                        var _spi = kv.Value[0];
                        // NextPlayが設定済みの場合のみ実施（設定されていなければそもそも連続再生の対象外）
                        if (_spi.NextPlay != null)
                        {
                            _spi.NextPlay = e.SignalTime.AddSeconds(_spi.Interval);

                            Log.WriteEntry(tag,
                                "リピート再生時刻をリセットしました(OS時刻変更操作)。",
                                LogLevel.Information,
                                SharedFunction.ArrayToDictionaly(new string[] {
                                "script", _spi.FixedScript.Key,
                                "guid", _spi.Guid.ToString(),
                                "lastclock", this._lastClock.Value.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                                "clock", e.SignalTime.ToString("yyyy/MM/dd HH:mm:ss.fff")
                                })
                                );
                        }
                    }
                }
            }
            // Stored after the jump check, so each tick is compared with the one before it.
            this._lastClock = e.SignalTime;

            bool tf = false;
            var dueList = new List<KeyValuePair<int, ScriptPlayInfo[]>>();
            // Due times are compared with DateTime.Now, not the signal time.
            foreach (var kv in this._playInfos) {
                var _spi = kv.Value[0];
                if (_spi.NextPlay != null) {
                    if (((DateTime)_spi.NextPlay).CompareTo(DateTime.Now) < 0) {
                        // NextPlay is cleared before queuing, so the next tick cannot pick up the
                        // same line again while it plays.
                        _spi.NextPlay = null;
                        dueList.Add(kv);
                        tf = true;
                    }
                }
            }

            if (tf)
            {
                foreach (var item in dueList)
                {

                    // A refused queue entry is treated as a finished pass. OnScriptPlayEnd then
                    // either sets a new NextPlay or ends the session.
                    if (_playHost.OutputAddQueue(item.Value) == false)
                    {
                        // すでに放送予定がある
                        this.OnScriptPlayEnd(item.Value);
                    }
                }
            }


            //LOG削除チェック
            if (_lastLogCheckTime.Minute != e.SignalTime.Minute)
            {
                _lastLogCheckTime = e.SignalTime;
                Task.Run(() => this.RefreshLogFolder(e.SignalTime));
            }
        }

        /// <summary>
        /// Walks a script tree and removes each Condition the host evaluates to false from its
        /// parent's SubItems, then recurses into the remaining conditions, language sets and
        /// blocks. Parents of any other type keep the condition. A condition the host does not
        /// evaluate (ApplyCondition returns false) is kept and recursed into.
        /// </summary>
        private void AppliCondition(object parent, List<TreeBase> subItems, Business business)
        {
            if (parent == null || subItems == null) return;
            //条件タグを縮ませる
            foreach (var item in subItems.OfType<Condition>())
            {
                bool result;
                if (this._playHost.ApplyCondition(business, item, out result))
                {
                    if (!result)
                    {
                        if (parent is LanguageSet)
                        {
                            ((LanguageSet)parent).SubItems.Remove(item);
                        }
                        else if (parent is Condition)
                        {
                            ((Condition)parent).SubItems.Remove(item);
                        }
                        else if (parent is Block)
                        {
                            ((Block)parent).SubItems.Remove(item);
                        }
                        else if (parent is Unknown)
                        {
                            ((Unknown)parent).SubItems.Remove(item);
                        }
                        else if (parent is Script)
                        {
                            ((Script)parent).SubItems.Remove(item);
                        }
                        // Returns right after a removal, because the list being enumerated has
                        // just changed. Conditions after it at this level and the language-set and
                        // block passes are skipped.
                        return;
                    }
                }
                this.AppliCondition(item, item.SubItems, business);
            }
            //言語選択
            foreach (var item in subItems.OfType<LanguageSet>())
            {
                this.AppliCondition(item, item.SubItems, business);
            }
            //ブロック見て回る
            foreach (var item in subItems.OfType<Block>())
            {
                this.AppliCondition(item, item.SubItems, business);
            }
        }
        /// <summary>
        /// For each top-level LanguageSet whose first sub-item is a Tts, it calls action with the
        /// Tts text and the set's language. Nested sets and sets that begin with anything else are
        /// skipped.
        /// </summary>
        private static void WriteItems(List<TreeBase> items, Action<string, string> action)
        {
            foreach (var el in items
                .Where(item => item is LanguageSet)
                .Select(item => new {item, lang = item as LanguageSet})
                .Where(e => e.lang.SubItems.Count > 0)
                .Select(e => new {e, subitem = e.lang.SubItems[0]})
                .Where(e => e.subitem is Tts)
                .Select(e => new {e, tts = e.subitem as Tts})) {

                action.Invoke(el.tts.Text, el.e.e.lang.Language);
            }
        }
        /// <summary>
        /// Appends one row to a CSV in folderName. The name is "scrlog" plus 8 date digits, and
        /// one-shot files add the 9 digits of HHmmssfff, so every one-shot call gets its own file.
        /// Nothing is written if the folder is missing, and any exception is only logged as a
        /// warning.
        /// </summary>
        private void OutputToScriptCsv(DateTime timeStamp, string message, Script script, string[] sellangs, string folderName, bool oneShot)
        {
            try
            {
                if (Directory.Exists(folderName))
                {
                    var date = String.Format("{0:D4}/{1:D2}/{2:D2}", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                    var time = String.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", timeStamp.Hour, timeStamp.Minute, timeStamp.Second, timeStamp.Millisecond);
                    string filename = "scrlog" + date.Replace("/", "");
                    if (oneShot)
                    {
                        filename += time.Replace(":", "").Replace(".", "");
                    }
                    var path = Path.Combine(folderName, filename + ".csv");
                    var langdic = Settings.Languages.Value;

                    // The header is written only when the file is created: the date, the action
                    // column, then one column per configured language in key order. Rows use the
                    // same key order.
                    if (!File.Exists(path))
                    {
                        using (var writer = new StreamWriter(path, true, Encoding.UTF8))
                        {
                            writer.Write(date + ",");
                            writer.Write("動作,");
                            foreach (var langcode in langdic.Keys)
                            {
                                if (langdic.ContainsKey(langcode))
                                {
                                    writer.Write(langdic[langcode] + ",");
                                }
                                else {
                                    writer.Write(langcode + ",");
                                }
                            }
                            writer.Write('\n');
                        }
                    }

                    using (var writer = new StreamWriter(path, true, Encoding.UTF8))
                    {
                        // Rows keep the time only to whole seconds.
                        time = time.Substring(0, time.IndexOf('.'));
                        writer.Write(time + ",");
                        writer.Write(message + ",");

                        // Every configured language is pre-seeded with an empty cell, so each row
                        // lines up with the header. Only languages in sellangs get their quoted
                        // text. With a null script, as at end or stop, the row holds just the time
                        // and the message.
                        var sorttextdic = new Dictionary<string, string>();
                        foreach (var langcode in langdic.Keys)
                        {
                            sorttextdic[langcode] = "";
                        }
                        if (script != null)
                        {
                            WriteItems(script.SubItems, (text, lang) =>
                            {
                                if (sorttextdic.ContainsKey(lang)) {
                                    sorttextdic[lang] = text;
                                }
                            });

                            foreach(var sorttext in sorttextdic)
                            {
                                if (sellangs.Contains(sorttext.Key)) {
                                    writer.Write("\"" + sorttext.Value + "\",");
                                } else
                                {
                                    writer.Write(",");
                                }
                            }
                        }
                        writer.Write('\n');
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("OutputToScriptCsv", ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// Writes the same event as a text block in a .log file, using the same file-naming rule: a
        /// bracketed date and time, the action line, one "name : text" line per selected language,
        /// then a blank line.
        /// </summary>
        private void OutputToScriptLog(DateTime timeStamp, string message, Script script, string[] sellangs, string folderName, bool oneShot)
        {
            try
            {
                if (Directory.Exists(folderName))
                {
                    var date = String.Format("{0:D4}/{1:D2}/{2:D2}", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                    var time = String.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", timeStamp.Hour, timeStamp.Minute, timeStamp.Second, timeStamp.Millisecond);
                    string filename = "scrlog" + date.Replace("/", "");
                    if (oneShot)
                    {
                        filename += time.Replace(":", "").Replace(".", "");
                    }
                    var path = Path.Combine(folderName, filename + ".log");
                    var langdic = Settings.Languages.Value;

                    using (var writer = new StreamWriter(path, true, Encoding.UTF8))
                    {
                        time = time.Substring(0, time.IndexOf('.'));
                        writer.Write("[" + date + " " + time + "]\r\n");
                        writer.Write("動作:" + message + "\r\n");

                        if (script != null)
                        {
                            WriteItems(script.SubItems, (text, lang) =>
                            {
                                if (sellangs.Contains(lang)) {
                                    writer.Write(langdic[lang] + " : " + text + "\r\n");
                                }
                            });
                        }
                        writer.Write("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("OutputToScriptLog", ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// State of the one-time check on the configured log folder.
        /// </summary>
        private enum AccessCheck
        {
            BeforeCheck, OK, NG
        }
        
        /// <summary>
        /// Resolves the log root, which defaults to ProgramDataRoot\Log\ScriptText. A FOLDER entry
        /// in ScriptText is checked once: it must exist and pass CheckAccessControl. The cached
        /// result is used from then on. A folder that fails the check, or is missing at that first
        /// check, is never retried and the default is returned.
        /// </summary>
        private static string GetLogFolder() {
            var folderName = Path.Combine(Constz.Folder.ProgramDataRoot, @"Log\ScriptText");
            var scripttext = Settings.ScriptText.Value;
            if (scripttext != null && scripttext.ContainsKey("FOLDER")) {
                if (_accessCheck == AccessCheck.BeforeCheck)
                {
                    _accessCheck = AccessCheck.NG;
                    if (Directory.Exists(scripttext["FOLDER"]))
                    {
                        if (CheckAccessControl(scripttext["FOLDER"])) {
                            _accessCheck = AccessCheck.OK;
                        }
                    }
                    else {
                        Log.WriteEntry("GetLogFolder", string.Format("'{0}'は有効なディレクトリではありません。", scripttext["FOLDER"]), LogLevel.Warning);
                    }
                }

                if (_accessCheck == AccessCheck.OK) {
                    folderName = scripttext["FOLDER"];
                }
            }
            return folderName;
        }
        /// <summary>
        /// Creates the directory if needed, then fails if any access rule, explicit or inherited,
        /// is a Deny rule, whoever it applies to. An exception sets the shared _accessCheck to NG
        /// even when the path is a subfolder checked by WriteScriptText, so later GetLogFolder
        /// calls fall back to the default root.
        /// </summary>
        private static bool CheckAccessControl(string path)
        {
            try
            {
                Directory.CreateDirectory(path);  //ディレクトリがなければ作成
                DirectorySecurity ds = Directory.GetAccessControl(path);
                AuthorizationRuleCollection rules = ds.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        Log.WriteEntry("CheckAccessControl", string.Format("'{0}'へのアクセス権限が付与されていません。", path), LogLevel.Warning);
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                _accessCheck = AccessCheck.NG;
                Log.WriteEntry("CheckAccessControl", string.Format("'{0}'は有効なディレクトリではありません。", path), LogLevel.Warning);
                return false;
            }
        }

        /// <summary>
        /// Deletes old files from the key subfolders of the log root. Names starting with "scrlog"
        /// in any case are parsed. An 8-digit suffix is a daily file, removed once it is 365 or
        /// more days older than today's date. Any other suffix is read as yyyyMMddHHmmss from its
        /// first 14 digits, which ignores the milliseconds of one-shot names, and is removed after
        /// 24 hours. A parse failure ends the pass and is logged once per message.
        /// </summary>
        private void RefreshLogFolder(DateTime today)
        {
            var folderName = GetLogFolder();

            try
            {
                if (Directory.Exists(folderName)) {
                    //ファイルの掃除
                    var dirs = Directory.GetDirectories(folderName);
                    foreach (var path in dirs)
                    {
                        
                        if (this._keylist.Contains(Path.GetFileNameWithoutExtension(path)))
                        {
                            var files = Directory.GetFiles(path);
                            foreach (var file in files)
                            {
                                var filename = Path.GetFileNameWithoutExtension(file);
                                if (filename.Length >= 6 && filename.Substring(0, 6).ToLower() == "scrlog")
                                {
                                    var str = filename.Substring(6);
                                    if (str.Length == 8)
                                    {
                                        //年月日
                                        var year = Convert.ToInt32(str.Substring(0, 4));
                                        var month = Convert.ToInt32(str.Substring(4, 2));
                                        var day = Convert.ToInt32(str.Substring(6, 2));
                                        var dt = new DateTime(year, month, day);
                                        if (today.Date - dt.Date >= TimeSpan.FromDays(365))
                                        {
                                            File.Delete(file);
                                        }
                                    }
                                    else {
                                        //日時分秒
                                        var year = Convert.ToInt32(str.Substring(0, 4));
                                        var month = Convert.ToInt32(str.Substring(4, 2));
                                        var day = Convert.ToInt32(str.Substring(6, 2));
                                        var hour = Convert.ToInt32(str.Substring(8, 2));
                                        var min = Convert.ToInt32(str.Substring(10, 2));
                                        var sec = Convert.ToInt32(str.Substring(12, 2));
                                        var dt = new DateTime(year, month, day, hour, min, sec);
                                        if (today - dt >= TimeSpan.FromHours(24))
                                        {
                                            File.Delete(file);
                                        }
                                    }


                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_errorloglist.Contains(ex.Message)) {
                    Log.WriteEntry(this._tags["RefreshLogFolder"], ex.Message, LogLevel.Warning);
                    this._errorloglist.Add(ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Prepares a script for output in three passes: the host converts every VariablePrompt for
        /// the business, every Prompt gets its ResolvedKey for its language and talker, then each
        /// top-level LanguageSet goes to ReleaveScript.
        /// </summary>
        private void FormatScript(Script scr, Business business)
        {
            foreach (var prompt in scr.EnumDescendants().OfType<VariablePrompt>())
            {
                this._playHost.ConvertVariable(business, prompt);
            }
            foreach (var prompt in scr.EnumDescendants().OfType<Prompt>())
            {
                prompt.ResolvedKey = this._playHost.SelectPrompt(prompt.Key, prompt.Language, prompt.Talker);
            }
            foreach (var lset in scr.SubItems.OfType<LanguageSet>())
            {
                this._playHost.ReleaveScript(lset);
            }
        }

        /// <summary>
        /// Returns the line indexes of the sessions currently in _playInfos.
        /// </summary>
        public int[] GetNowPlayingLineIndexes()
        {
            return this._playInfos.Keys.ToArray();
        }

        public bool IsNowPlaying(int lineIndex)
        {
            return this._playInfos.ContainsKey(lineIndex);
        }

        /// <summary>
        /// Returns the stored array for an active line, or null when the line has no session.
        /// </summary>
        public ScriptPlayInfo[] GetCurrent(int lineIndex)
        {
            if (this._playInfos.ContainsKey(lineIndex)) {
                return this._playInfos[lineIndex];
            }

            return null;
        }
        
        /// <summary>
        /// Always returns null.
        /// </summary>
        public ScriptPlayInfo[] GetNowPlaying(int lineIndex)
        {
            return null;
        }


        /// <summary>
        /// Saves settings, including the languages, repeat, interval and stop behavior that remote
        /// messages update.
        /// </summary>
        public bool Close()
        {
            Settings.SaveSetting();
            return true;
        }

        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<Object> results)
        {
            return false;
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            this._remoteHost = remotingHost;
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }
        
        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        /// <summary>
        /// Answers a single client's query. Play and stop state are sent as serialized
        /// dictionaries. The stop behavior is a 4-byte int sent under the StopBehavior code, and
        /// the fadeout state is 1 byte sent under the FadeOut code, so replies to those two use
        /// codes different from the requests.
        /// </summary>
        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
            var code = (MessageCode) e.Message;
            switch (code)
            {
                case MessageCode.ListenNowPlay:
                    //現在放送状況
                    e.Client.SendBinary(base.RemotingId, MessageCode.ListenNowPlay.GetHashCode(),
                        this._playInfos.ToBinary());
                    break;
                case MessageCode.ListenStopStatus:
                    e.Client.SendBinary(base.RemotingId, MessageCode.ListenStopStatus.GetHashCode(),
                        this._stoppings.ToBinary());
                    break;
                case MessageCode.ListenStopBehavior:
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(BitConverter.GetBytes(Settings.LastStopBehavior.Value), 0, 4);
                    
                        e.Client.SendBinary(base.RemotingId, MessageCode.StopBehavior.GetHashCode(), ms.ToArray());
                    }
                    break;
                case MessageCode.ListenFadeOut:
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(BitConverter.GetBytes(_fadeoutCache), 0, 1);
                        e.Client.SendBinary(base.RemotingId, MessageCode.FadeOut.GetHashCode(), ms.ToArray());
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a single-play info for ja, en, zh and ko with Repeat 1 and Interval 1. The same
        /// new guid is used as both Guid and SourceGuid. Each non-Japanese VariablePrompt takes the
        /// ParamKey of the Japanese VariablePrompt with the same Key, where one exists.
        /// </summary>
        private ScriptPlayInfo CreateSPI(Script script, Business business)
        {
            //言語
            var languages = new List<string>();
            languages.Add(ISO639.JA);
            languages.Add(ISO639.EN);
            languages.Add(ISO639.ZH);
            languages.Add(ISO639.KO);

            //パラメータをデフォルト言語から転写
            var jaParams = script.EnumDescendants().OfType<VariablePrompt>().Where(item => item.Language == ISO639.JA);
            if (jaParams != null)
            {
                script.EnumDescendants().OfType<VariablePrompt>().Where(item => item.Language != ISO639.JA).ToList()
                .ForEach(item =>
                {
                    var paramEntry = jaParams.FirstOrDefault(obj => obj.Key == item.Key);
                    if (paramEntry != null)
                    {
                        item.ParamKey = paramEntry.ParamKey;
                    }
                });
            }

            var guid = Guid.NewGuid();

            return new ScriptPlayInfo(script, PlayPriority.Normal, guid, languages)
            {
                Business = business,
                SourceGuid = guid,
                UserData = null,
                Repeat = 1,
                Interval = 1
            };
        }

        /// <summary>
        /// Returns deferred writers for the four output keys. Settings.ScriptText maps each key to
        /// a mode. "ON" always writes, "ScriptTextAddTarget" writes only for keys in the add list,
        /// and "ScriptTextRemoveTarget" writes unless the key is in the remove list. A missing key
        /// or an unknown mode adds nothing. Example: CSV_PERDAY=ON and
        /// LOG_ONESHOT=ScriptTextAddTarget, with the script not in the add list, returns only
        /// CSV_PERDAY.
        /// </summary>
        private List<KeyValuePair<string, Action>> WriteScriptText(DateTime timeStamp, string scriptkey, Script script, string[] languages, string message)
        {
            // The root is resolved now, but each subfolder is checked only when its action runs.
            var folder = GetLogFolder();

            var chktarget = new Dictionary<string, Func<string, bool>>();
            chktarget["ON"] = (scrkey) => { return true; };
            chktarget["ScriptTextAddTarget"] = (scrkey) => { return Settings.ScriptTextAddTarget.Value != null ?Settings.ScriptTextAddTarget.Value.Contains(scrkey):false; };
            chktarget["ScriptTextRemoveTarget"] = (scrkey) => { return Settings.ScriptTextRemoveTarget.Value != null ? !Settings.ScriptTextRemoveTarget.Value.Contains(scrkey) : true; };
            Func<DateTime, string, string, Action<DateTime, string, Script, string[], string, bool>, bool, Action> Create = (timestamp, msg, key, action, oneshot) =>
            {
                var item = Settings.ScriptText.Value;
                if (item != null)
                {
                    if (item.ContainsKey(key))
                    {
                        var value = item[key];
                        if (chktarget.ContainsKey(value))
                        {
                            if (chktarget[value](scriptkey))
                            {
                                return () =>
                                {
                                    string targetFolder = Path.Combine(folder, key);
                                    // A missing subfolder is created through CheckAccessControl.
                                    // If that fails, the same key folder under the default root is
                                    // used instead.
                                    if (!Directory.Exists(targetFolder))
                                    {
                                        if (!CheckAccessControl(targetFolder))
                                        {
                                            targetFolder = Path.Combine(Path.Combine(Constz.Folder.ProgramDataRoot, @"Log\ScriptText"), key);
                                            Directory.CreateDirectory(targetFolder);
                                        }
                                    }
                                    action(timestamp, msg, script, languages, targetFolder, oneshot);
                                };
                            }
                        }
                    }
                }
                return null;
            };
            var fncList = new List<KeyValuePair<string, Action>>();
            Action act;
            act = Create(timeStamp, message, "CSV_PERDAY", this.OutputToScriptCsv, false);
            if (act != null)
            {
                fncList.Add(new KeyValuePair<string, Action>("CSV_PERDAY", act));
            }
            act = Create(timeStamp, message, "LOG_PERDAY", this.OutputToScriptLog, false);
            if (act != null)
            {
                fncList.Add(new KeyValuePair<string, Action>("LOG_PERDAY", act));
            }
            act = Create(timeStamp, message, "CSV_ONESHOT", this.OutputToScriptCsv, true);
            if (act != null)
            {
                fncList.Add(new KeyValuePair<string, Action>("CSV_ONESHOT", act));
            }
            act = Create(timeStamp, message, "LOG_ONESHOT", this.OutputToScriptLog, true);
            if (act != null)
            {
                fncList.Add(new KeyValuePair<string, Action>("LOG_ONESHOT", act));
            }
            return fncList;
        }
        /// <summary>
        /// Logs the end or stop of a session with a null script, so each row holds only the time
        /// and the message. Actions are merged by key with the last one winning, so a multi-script
        /// session queues at most one write per target, four in all.
        /// </summary>
        private void WriteScriptAtEnd(string message, ScriptPlayInfo[] spis)
        {
            var timeStamp = DateTime.Now;

            IEnumerable<KeyValuePair<string, Action>> fncList = new List<KeyValuePair<string, Action>>();
            foreach (var spi in spis)
            {
                if (spi.FixedScript.Log != "OFF")
                {
                    fncList = fncList.Concat(WriteScriptText(timeStamp, spi.FixedScript.Key, null, spi.FixedLanguages, message));
                }
            }
            var fncDic = new Dictionary<string, Action>();
            foreach(var item in fncList)
            {
                fncDic[item.Key] = item.Value;
            }
            foreach(var action in fncDic.Values)
            {
                this._squeue.DispatchAsync(action);
            }
        }

        /// <summary>
        /// Handles binary commands. The message is turned back into a MessageCode by name, and
        /// unknown codes are ignored.
        /// </summary>
        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
            MessageCode code = MessageCode.Unknown;
            if (Enum.TryParse(e.Message.ToString(), out code) == false)
                return;

            switch (code)
            {
                case MessageCode.Play:
                    var spis = e.Data.FromBinary<ScriptPlayInfo[]>();
                    if (spis == null || spis.Length == 0)
                    {
                        break;
                    }

                    IEnumerable<KeyValuePair<string, Action>> fncList = new List<KeyValuePair<string, Action>>();
                    var timeStamp = DateTime.Now;
                    // Every script is formatted and gets its own start-logging actions, which are
                    // not merged by key. The Last* settings are overwritten per element, so the
                    // last element's values remain.
                    foreach (var spi in spis)
                    {
                        this.FormatScript(spi.FixedScript, spi.Business);

                        if (spi.FixedScript.Log != "OFF")
                        {
                            fncList = fncList.Concat(WriteScriptText(timeStamp, spi.FixedScript.Key, spi.FixedScript, spi.FixedLanguages, "放送開始"));
                        }

                        //言語、回数、間隔の記録
                        Settings.LastLanguages.Value.Clear();
                        Settings.LastLanguages.Value.AddRange(spi.FixedLanguages);
                        Settings.LastRepeat.Value = spi.Repeat;
                        Settings.LastInterval.Value = spi.Interval;

                    }
                    foreach (var item in fncList)
                    {
                        this._squeue.DispatchAsync(item.Value);
                    }

                    // Only an accepted queue entry is stored under the first element's line index.
                    // A refused one goes straight to OnScriptPlayEnd as if it had already played.
                    if (_playHost.OutputAddQueue(spis) == true)
                    {
                        this._playInfos[spis[0].LineIndex] = spis;

                        this.OnChangePlayStatus();
                    } else {
                        // すでに再生予約済みの場合には即時終了扱いとする
                        this.OnScriptPlayEnd(spis);
                    }
                    break;

                case MessageCode.Stop:

                    // Layout: a 4-byte line index, then an optional 4-byte flag where nonzero
                    // means withRemote, both in machine byte order. Example: bytes for 3 followed
                    // by 1 call StopPlaying(3, true).
                    if (e.Data.Length >= 4) {
                        var lineIndex = BitConverter.ToInt32(e.Data, 0);
                        var withRemote = false;
                        if (e.Data.Length >= 8) {
                            withRemote = BitConverter.ToInt32(e.Data, 4) == 0 ? false : true;
                        }
                        
                        this.StopPlaying(lineIndex, withRemote);
                    }

                    //停止
                    break;


                case MessageCode.StopBehavior:
                    if (e.Data.Length >= 4) {
                        // Stores the new behavior and relays the same bytes to all clients.
                        Settings.LastStopBehavior.Value = BitConverter.ToInt32(e.Data, 0);
                        this._remoteHost.SendBinaryToAll(this, MessageCode.StopBehavior.GetHashCode(), e.Data);
                    }
                    break;
                case MessageCode.FadeOut:
                    // The first byte becomes the cached state and is published on the "fadeout"
                    // topic. It is skipped before Initialize, when the publisher is still null.
                    if (this._fadeoutPub != null && e.Data.Length >= 1)
                    {
                        this._fadeoutCache = BitConverter.ToBoolean(e.Data, 0);
                        this._fadeoutPub.Send("fadeout", this._fadeoutCache, this);
                    }
                    break;
                case MessageCode.StopStatus:
                case MessageCode.StopBehaviorRequest:
                default:
                    break;
            }

        }
        

        /// <summary>
        /// Handles text commands. Numeric commands parse Texts[0] and ignore non-numeric text.
        /// LanguageChange replaces the saved list with all the texts.
        /// </summary>
        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            var code = MessageCode.Unknown;
            if (!Enum.TryParse(e.Message.ToString(), out code))
                return;
            Action<Action<int>> setIntValue = action =>
            {
                var v = 0;
                if (int.TryParse(e.Texts[0], out v))
                    action(v);
            };
            switch (code) {
                case MessageCode.LanguageChange:
                    Settings.LastLanguages.Value.Clear();
                    Settings.LastLanguages.Value.AddRange(e.Texts);
                    break;
                case MessageCode.RepeatChange:
                    setIntValue(value => Settings.LastRepeat.Value = value);
                    break;
                case MessageCode.IntervalChange:
                    setIntValue(value => Settings.LastInterval.Value = value);
                    break;
                case MessageCode.ScriptIntervalChange:
                    setIntValue(value => Settings.ScriptInterval.Value = value);
                    break;
                case MessageCode.ScriptIntervalPitchChange:
                    setIntValue(value => Settings.LastScriptIntervalPitch.Value = value);
                    break;
                case MessageCode.FadeOut:
                    break;
            }

        }

        /// <summary>
        /// Raises NowPlayingChanged with the active line indexes, then pushes the full active and
        /// stopping maps to every client.
        /// </summary>
        private void OnChangePlayStatus()
        {
            this.NowPlayingChanged?.Invoke(this, new NowPlayingEventArgs(this._playInfos.Keys.ToList()));
            this._remoteHost.SendBinaryToAll(this, MessageCode.ListenNowPlay.GetHashCode(), this._playInfos.ToBinary());
            this._remoteHost.SendBinaryToAll(this, MessageCode.ListenStopStatus.GetHashCode(), this._stoppings.ToBinary());
        }
        /// <summary>
        /// The parameter hides the field of the same name. Only the given dictionary is sent under
        /// ListenPlaying.
        /// </summary>
        private void OnChangePlayScript(ConcurrentDictionary<int, ScriptPlayInfo[]> _playInfos)
        {
            this._remoteHost.SendBinaryToAll(this, MessageCode.ListenPlaying.GetHashCode(), _playInfos.ToBinary());
        }

        public int[] GetStopPlayingLineIndexes()
        {
            return this._stoppings.Keys.ToArray();
        }




        /// <summary>
        /// Stops one line and ignores unknown lines. If NextPlay is null, the line is playing or
        /// queued: the stop is logged, recorded in _stoppings and cancelled through the host. The
        /// entry stays until the host reports the end, and OnScriptPlayEnd then finishes it without
        /// repeating. If NextPlay is set, nothing is playing, so the session ends right away.
        /// </summary>
        public void StopPlaying(int lineIndex, bool withRemote)
        {
            var tag = this._tags["StopPlaying"];

            if (this._playInfos.ContainsKey(lineIndex))
            {
                var _playInfo = this._playInfos[lineIndex];

                var spi = _playInfo[0];

                //時間による連続再生を中止させる
                var nextplay = spi.NextPlay;
                if (nextplay == null)
                {
                    this.WriteScriptAtEnd("放送停止", _playInfo);
                    // withRemote always cancels partway and marks the line true.
                    if (withRemote)
                    {
                        // 放送停止MsgをGPIから受け取ったときの挙動
                        this._stoppings.AddOrUpdate(lineIndex, true, (k, v) => { return true; });
                        this._playHost.OutputCancel(lineIndex, OutputCancelMode.Partway);
                    } else {
                        // With behavior 0 the first request cancels at once. Otherwise the first
                        // request marks false and cancels at Activation, when the body ends, and a
                        // second request for the same line finds the key and cancels at once.
                        if (Settings.LastStopBehavior.Value == 0 || this._stoppings.ContainsKey(lineIndex))
                        {
                            //放送を中止させる
                            this._stoppings.AddOrUpdate(lineIndex, true, (k, v) => { return true; });
                            this._playHost.OutputCancel(lineIndex);
                        }
                        else
                        {
                            //本文終了で放送を中止させる
                            this._stoppings.AddOrUpdate(lineIndex, false, (k, v) => { return false; });
                            this._playHost.OutputCancel(lineIndex, OutputCancelMode.Activation);
                        }
                    }
                    this._remoteHost.SendBinaryToAll(this, MessageCode.ListenStopStatus.GetHashCode(), this._stoppings.ToBinary());
                }
                else {
                    // A line waiting for its next repeat has nothing to cancel, so it is removed,
                    // announced and broadcast here just as in OnScriptPlayEnd.
                    this.WriteScriptAtEnd("放送終了", _playInfo);
                    //放送予約だけ次の配列を削除しておく
                    ScriptPlayInfo[] _;
                    bool __;
                    this._playInfos.TryRemove(lineIndex, out _);
                    this._stoppings.TryRemove(lineIndex, out __);
                    //再生終了イベント
                    this.ScriptPlaySessionEnd?.Invoke(this, new ScriptPlayEventArgs(_playInfo));
                    this.OnChangePlayStatus();
                }
            }
        }

        /// <summary>
        /// Takes a value from the "fadeout" topic. It only updates the cache, which is not
        /// republished.
        /// </summary>
        public void Receive(string key, bool value)
        {
            this._fadeoutCache = value;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool FromPlayWithRemote()
        {
            return true;
        }
    }
}
