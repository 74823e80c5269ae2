/*
 * Turns broadcast scripts into a SQLite database through a play-manager host. Scripts collect
 * through SetScripts and are filtered once by the key list that arrives on the "script_title"
 * pub/sub topic. Release(IPlayManagerServerHost) stores the host, and only after that does Begin
 * open the database. Begin first rebuilds Sound_Path: the host outputs sound files for every
 * variable combination of each script, and one row is recorded per distinct file base name. It
 * then rewrites the lang_ columns of Category_Script with the host's ReleaveScript output. Most of
 * the playback interface members return empty results.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using IXTERIX.Broadcasting;
using IXTERIX.Common;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Plugin;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using IXTERIX.Util;
using System.Data;
using System.IO;


namespace IXTERIX.BroadcastServer
{
    public class Converter : IBroadcastPlugin, IPlayManagerServer, IPlayManagerCore, ISubscriber<string[]>
    {
        //--------------------------------------------------
        #region フィールド

        private AssemblyInfo _assemblyInfo;
        /// <summary>
        /// Null until Release(IPlayManagerServerHost) stores a host; while it is null, Begin
        /// returns without doing anything.
        /// </summary>
        private IPlayManagerServerHost _playManagerServerHostProxy;

        private List<Script> _scripts = new List<Script>();
        /// <summary>
        /// Null until the first Receive, which is what holds off filtering until a key list exists.
        /// </summary>
        private string[] _scriptkeys;

        /// <summary>
        /// Becomes true the first time FilteringScripts runs with both a script list and a key
        /// list; after that, only SetScripts applies the keys.
        /// </summary>
        private bool _initialized;
        #endregion
        #region コンストラクタ

        public Converter()
        {
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
            // Joining the "script_title" topic is what delivers key arrays to Receive.
            PubSubCenter.Join("script_title", this);
        }
        #endregion
        #region メソッド

        /// <summary>
        /// Scripts are appended, not replaced; after filtering has run once, scripts added later
        /// are kept only if their key is in the key list.
        /// </summary>
        public void SetScripts(List<Script> scripts)
        {
            foreach (var script in scripts)
            {
                // Before filtering has run, every script is accepted. The short-circuit means
                // _scriptkeys, which may still be null, is read only once filtering has happened.
                if (!_initialized || _scriptkeys.Contains(script.Key))
                {
                    _scripts.Add(script);
                }
            }
            FilteringScripts();
        }
        /// <summary>
        /// Each message replaces the key list, but only the first one with scripts present triggers
        /// filtering. Later lists affect only the scripts that SetScripts adds afterwards.
        /// </summary>
        public void Receive(string key, string[] value)
        {
            _scriptkeys = value;
            FilteringScripts();
        }
        private void FilteringScripts()
        {
            if (_scripts != null && _scriptkeys != null && !_initialized)
            {
                _initialized = true;
                // Keeps only scripts whose Key is in the list. If the keys are ["A","C"] and the
                // scripts are A, B and C, then A and C remain.
                var list = _scripts.Where(script => _scriptkeys.Contains(script.Key));
                _scripts = list.ToList();
            }
        }

        private static Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(IPlayManagerServerHost host, Script script)
        {
            // Only Japanese prompts supply hints, so each hint describes one variable slot. A
            // numeric hint carries its digit count; a prompt with Hint "numeric" and Digit 3
            // yields "numeric:3".
            var hints = script.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Language == "ja").Select(vp =>
            {
                return ((vp.Hint == "numeric") ? vp.Hint + ":" + (vp.Digit) : vp.Hint);
            }).ToArray();

            var values = EnumVariableParams(host, hints);
            // 値を列挙する案件リゾルバが無ければnull(ApplyVariablesはnullなら変数を当てはめない)
            if (values == null) return null;

            Dictionary<string, List<KeyValuePair<string, string>>> keyMap = new Dictionary<string, List<KeyValuePair<string, string>>>();

            foreach (var item in values)
            {
                string key = item.Key;

                // Every numeric variant is folded into the single key "numeric". If the host
                // returns both "numeric:2" and "numeric:4", the list enumerated last overwrites
                // the other.
                if (key.Contains("numeric"))
                {
                    key = "numeric";
                }
                keyMap[key] = item.Value;
            }

            return keyMap;
        }
        public static Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(IPlayManagerServerHost host, string[] hints)
        {
            // A null host yields null, which ApplyVariables treats as having no values to apply.
            return ((host != null) ? host.EnumVariableParams(hints) : null);
        }

        /// <summary>
        /// Builds a normal-priority play request that runs once. Source languages are ja, en, zh
        /// and ko, in that order, and the business data holds the substituted variable values.
        /// </summary>
        private static ScriptPlayInfo CreateSPI(Script script, Business business)
        {
            var sources = new List<string>();
            sources.Add("ja");
            sources.Add("en");
            sources.Add("zh");
            sources.Add("ko");
            // One new Guid serves as both the request id and SourceGuid, so every call gives a
            // distinct pair.
            var guid = Guid.NewGuid();
            var spi = new ScriptPlayInfo(script, PlayPriority.Normal, guid, sources)
            {
                Business = business,
                SourceGuid = guid,
                UserData = null,
                Repeat = 1,
                Interval = 1,
            };
            return spi;
        }
        private static void ProcessSoundPath(IPlayManagerServerHost host, SQLiteConnection con, List<Script> scripts, string folderPath, Action<string> funcOutputMessage)
        {
            // Shared by every script and every combination, so a file base name already written by
            // an earlier script is never inserted again.
            Dictionary<string, bool> checkParams = new Dictionary<string, bool>();
            // テーブル削除
            using (var command = con.CreateCommand())
            {
                // The table is dropped and recreated outside the transaction, so rows from an
                // earlier run are gone even if the later inserts roll back.
                command.CommandText = "DROP TABLE IF EXISTS Sound_Path";
                command.ExecuteNonQuery();
            }

            string tableContents;
            string[] columnnames = new string[] { "path", "filename", "lang", "txt", "cond", "id", "sync", "remarks" };
            // The built schema reads "(pk_id INTEGER PRIMARY KEY AUTOINCREMENT, path TEXT,
            // filename TEXT, lang TEXT, txt TEXT, cond TEXT, id TEXT, sync TEXT, remarks TEXT)".
            tableContents = "(pk_id INTEGER PRIMARY KEY AUTOINCREMENT";
            foreach (var col in columnnames) {
                tableContents += string.Format(", {0} TEXT", col);
            }
            tableContents += ")";

            using (var command = con.CreateCommand())
            {
                command.CommandText = "CREATE TABLE Sound_Path" + tableContents;
                command.ExecuteNonQuery();
            }

            int fileNum = 0;
            // 一つのトランザクション
            using (var transaction = con.BeginTransaction())
            {
                // The host calls this once per sound file it outputs, passing the file path,
                // language, text and a created flag; the flag plays no part here.
                Action<string/*path*/, string/*lang*/, string/*text*/, bool/*created*/> importFunc = (string path, string lang, string text, bool created) =>
                {
                    string basename = Path.GetFileNameWithoutExtension(path);
                    // Deduplication goes by the name without extension, so a.wav and a.mp3, or
                    // a.wav in two folders, produce a single row.
                    if (!checkParams.ContainsKey(basename))
                    {
                        {// 再生したファイル
                            checkParams[basename] = true;
                           
                            Dictionary<string, string> fieldmap = new Dictionary<string, string>();
                            fieldmap["filename"] = Path.GetFileName(path);
                            fieldmap["lang"] = lang;
                            fieldmap["txt"] = text;
                            // id is derived from the language joined to the text, so identical
                            // text in the same language always gets the same id.
                            fieldmap["id"] = Common.SharedFunction.GetSha256(lang + text);
                            {// pathはフォルダ
                                // The file's folder is turned into a path relative to the database
                                // folder. With folderPath C:\db and file C:\db\ja\x\a.wav, "\ja\x"
                                // becomes "ja/x". A file directly in C:\db leaves the path column
                                // empty.
                                string relative = Path.GetDirectoryName(path).Substring(folderPath.Length);

                                if (relative.Length >= 1)
                                {
                                    // 先頭の区切り文字除去
                                    relative = relative.Substring(1);
                                    if (relative.Length > 0)
                                    {
                                        fieldmap["path"] = relative.Replace('\\', '/');
                                    }
                                }
                            }
                            {
                                string field_key = "";
                                string field_value = "";
                                List<string> field_params = new List<string>();

                                // Lists all eight columns in a fixed order, with numbered
                                // placeholders @v0 to @v7. Columns never filled here, such as
                                // cond, sync and remarks, are stored as empty strings.
                                foreach (string col in columnnames)
                                {
                                    string column_key = col;
                                    if (field_key.Length > 0) { field_key += ", "; }
                                    field_key += column_key;

                                    string column_value = "";
                                    if (fieldmap.ContainsKey(col))
                                    {
                                        column_value = fieldmap[col];
                                    }

                                    if (field_value.Length > 0) { field_value += ", "; }
                                    field_value += "@v" + field_params.Count;
                                    field_params.Add(column_value);
                                }
                                using (var command = new SQLiteCommand("INSERT INTO Sound_Path (" + field_key + ") VALUES(" + field_value + ")", con, transaction))
                                {
                                    for (int i = 0; i < field_params.Count; i++)
                                    {
                                        command.Parameters.AddWithValue("@v" + i, field_params[i]);
                                    }
                                    command.ExecuteNonQuery();
                                }
                            }

                            fileNum++;
                        }

                    }
                };
                // Maps a hint type to a converter, so business data gets typed values. Hints
                // without an entry keep the raw string.
                Dictionary<string, Func<string, object>> cast = new Dictionary<string, Func<string, object>>();
                cast["time"] = (string value) =>
                {
                    var ary = value.Split(':');
                    // Only hour and minute are kept, on the date 0001-01-01: "09:30" becomes 09:30
                    // on that date. Input without a colon throws.
                    return new DateTime(1, 1, 1, Convert.ToInt32(ary[0]), Convert.ToInt32(ary[1]), 0);
                };
                cast["numeric"] = (string value) =>
                {
                    return Convert.ToInt32(value);
                };
                foreach (var script in scripts) {
                    var valueMap = EnumVariableParams(host, script);

                    bool detectFirstError = false;

                    Dictionary<string, List<string>> errorParam = new Dictionary<string, List<string>>();
                    bool continueLoop = true;
                    // Repeats for as long as ApplyVariables returns true. Each pass fills
                    // sourceValueMap with the variable name mapped to its hint and chosen value.
                    while (continueLoop)
                    {
                        Dictionary<string, KeyValuePair<string, string>> sourceValueMap = new Dictionary<string, KeyValuePair<string, string>>();
                        // Each pass applies variables to a fresh DeepCopy, so the original script
                        // object is not the one ApplyVariables changes.
                        var replaced = script.DeepCopy();
                        continueLoop = replaced.ApplyVariables(valueMap, sourceValueMap);

                        var business = new Business();
                        business.Key = "Traffic";
                        foreach (var value in sourceValueMap)
                        {
                            if (cast.ContainsKey(value.Value.Key))
                            {
                                business.Data[value.Key] = cast[value.Value.Key].Invoke(value.Value.Value);
                            }
                            else
                            {
                                business.Data[value.Key] = value.Value.Value;
                            }
                        }


                        var spi = CreateSPI(replaced, business);
                        var planInfo = new Dictionary<string, string>();
                        planInfo["folderpath"] = folderPath;

                        // The host receives the folder path as plan info. The error callback
                        // records only the first error of each script, so at most one language is
                        // reported per script.
                        host.OutputSoundFiles(spi, planInfo, importFunc, (string language, List<string> list) =>
                        {
                            if (!detectFirstError)
                            {
                                detectFirstError = true;
                                if (!errorParam.ContainsKey(language))
                                {
                                    errorParam[language] = new List<string>();
                                }
                                errorParam[language] = list;
                            }
                        });
                    }

                    // Each recorded error becomes one line holding the script key, the language
                    // and the offending items in braces. It goes to the optional callback and to
                    // the console.
                    foreach(var errorKeyValuePair in errorParam)
                    {
                        string text = "一つの区切り単位に複数の可変部が含まれています\u21D2";
                        text += string.Format(" [{0}]", script.Key);
                        text += string.Format(" [{0}]", errorKeyValuePair.Key);
                        text += "{";
                        foreach (var value in errorKeyValuePair.Value)
                        {
                            text += string.Format(" [{0}]", value);
                        }
                        text += "}";
                        if (funcOutputMessage != null)
                        {
                            funcOutputMessage(text);
                        }
                        Console.WriteLine(text);
                    }
                }

                // The transaction commits only after every script has been processed. An exception
                // before this point leaves it uncommitted, and disposal rolls back the inserts.
                transaction.Commit();
            }

        }
        /// <summary>
        /// Rewrites each Category_Script row in two passes. The first reads every lang_xx column
        /// and replaces its value with the parts from host.ReleaveScript, joined by "//". The
        /// second writes those values back.
        /// </summary>
        private static void ProcessScript(IPlayManagerServerHost host, SQLiteConnection con)
        {
            List<Dictionary<string, string>> langMapList = new List<Dictionary<string, string>>();

            using (var command = con.CreateCommand())
            {
                command.CommandText = string.Format(@"SELECT * FROM Category_Script");
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The query is lazy and reads the current row through the reader, so it
                        // must be enumerated, as the loop below does, before the next Read moves
                        // on.
                        var xmllist = Enumerable.Range(0, reader.FieldCount).Select(index => new { index, name = reader.GetName(index) })
                            .Where(obj => obj.name.Substring(0, 5) == "lang_")
                            .Select(obj => new { index = obj.index, lang = obj.name.Substring(5, 2) })
                            .Select(obj => new { lang = obj.lang, xml = reader.GetString(obj.index) })
                            .Select(obj => new { lang = obj.lang, parts = host.ReleaveScript(obj.xml, obj.lang) })
                            .Select(obj => new
                            {
                                lang = obj.lang, xml = obj.parts.Aggregate("", (arg, xml) =>
                                {
                                    // Parts are joined with "//" and nothing is added at the
                                    // start: ["a","b","c"] becomes "a//b//c".
                                    if (arg.Length > 0)
                                    { arg += "//"; }
                                    return arg + xml;
                                })
                            });

                        Dictionary<string, string> langMap = new Dictionary<string, string>();
                        foreach (var set in xmllist)
                        {
                            langMap["lang_" + set.lang] = set.xml;
                        }
                        langMapList.Add(langMap);
                    }
                }
            }

            using (var command = con.CreateCommand())
            {
                command.CommandText = string.Format(@"SELECT * FROM Category_Script");
                // Rows are matched by read order. The n-th row read, counting from 1, is updated
                // where pk_id equals n.
                foreach (var record in langMapList.Select((xmlset, index) => new { xmlset, id = index + 1 })) {
                    string values = "";
                    command.Parameters.Clear();
                    foreach (var field in record.xmlset)
                    {
                        if (values.Length > 0) { values += ", "; }
                        string paramName = "@p" + command.Parameters.Count;
                        values += field.Key + " = " + paramName;
                        command.Parameters.AddWithValue(paramName, field.Value);
                    }

                    // For a row with lang_ja and lang_en this gives "UPDATE Category_Script SET
                    // lang_ja = @p0, lang_en = @p1 WHERE pk_id=1".
                    command.CommandText = "UPDATE Category_Script SET " + values + " WHERE pk_id=" + record.id;
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #region イベント

        public event EventHandler<NowPlayingEventArgs> NowPlayingChanged;
        public event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;
        public event EventHandler<NowPlayingEventArgs> PlayStopped;
        public event EventHandler<ScriptPlayEventArgs> ScriptPlaySessionEnd;
        #endregion

        //--------------------------------------------------
        #region メソッド

        public void Begin(string dbPath, Action<string> funcOutputMessage)
        {
            if (_playManagerServerHostProxy == null)
            {
                return;
            }
            try
            {
                // The database's folder also serves as the root for the relative paths in
                // Sound_Path, and is created if it is missing.
                var folderPath = Path.GetDirectoryName(dbPath);

                if (!Directory.Exists(folderPath))
                {
                    Common.SharedFunction.CreateFolderCaseNotExists(folderPath);
                }

                using (var connection = new SQLiteConnection("Data Source=" + dbPath))
                {
                    connection.Open();


                    // Sound_Path is built before Category_Script is rewritten, and both use the
                    // same open connection.
                    ProcessSoundPath(_playManagerServerHostProxy, connection, _scripts, folderPath, funcOutputMessage);
                    ProcessScript(_playManagerServerHostProxy, connection);
                }
            }
            catch (Exception ex)
            {
                // Any failure is written only to the console and does not reach the caller.
                Console.Write(ex.Message);
            }
        }
        public void Activate()
        {
        }

        public bool Close()
        {
            return true;
        }
        public ScriptPlayInfo[] GetCurrent(int lineIndex)
        {
            return null;
        }
        public ScriptPlayInfo[] GetNowPlaying(int lineIndex)
        {
            return null;
        }
        public int[] GetNowPlayingLineIndexes()
        {
            return null;
        }
        public int[] GetStopPlayingLineIndexes()
        {
            return null;
        }
        public void Initialize()
        {
        }
        public bool IsNowPlaying(int lineIndex)
        {
            return false;
        }
        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            return false;
        }
        public void Prepare()
        {
        }
        /// <summary>
        /// Stores the proxy that Begin needs, so this overload must run before Begin has any
        /// effect.
        /// </summary>
        public void Release(IPlayManagerServerHost playManagerServerHostProxy)
        {
            _playManagerServerHostProxy = playManagerServerHostProxy;
            foreach (var script in _scripts)
            {
                var params2 = EnumVariableParams(playManagerServerHostProxy, script);
            }
        }
        public void Release(IBroadcastPluginHost host)
        {
        }
        public void StopPlaying(int lineIndex, bool withRemote)
        {
        }

        #endregion

        #region プロパティ

        public AssemblyInfo AssemblyInfo
        {
            get
            {
                return _assemblyInfo;
            }
        }

        public string Icon
        {
            get;
            set;
        }

        public int Id
        {
            get
            {
                return ID;
            }
        }
        private const int ID = 600;
        /// <summary>
        /// Reports whether the one-time key filtering has run, not whether Initialize was called.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _initialized;
            }
        }

        public int SortOrder
        {
            get
            {
                return SortingOrder;
            }
        }
        const int SortingOrder = 1200;
        #endregion


        public bool FromPlayWithRemote()
        {
            return true;
        }
    }
}
