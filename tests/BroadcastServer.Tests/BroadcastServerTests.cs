/*
 * Tests the broadcast server assembly from outside. Internal static helpers are reached by
 * reflection through Call, the entry point runs in its own AppDomain, Converter is driven with
 * FakeHost and a SQLite file, and the remoting listener is exercised over a loopback port.
 * FakeHost records the variable value each render receives and reports fixed files and an error.
 * Keys answers every query with k1. Probe queues incoming messages for a test to take within five
 * seconds. Each test instance works under its own temporary folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.ScriptSyncer;
using IXTERIX.Broadcasting.SoundCache;
using IXTERIX.BroadcastServer;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using Xunit;

namespace BroadcastServer.Tests
{
    /// <summary>A play manager host that renders each combination as one file per language.</summary>
    class FakeHost : IPlayManagerServerHost
    {
        /// <summary>
        /// Values of "num" seen by OutputSoundFiles, in call order; 0 is recorded when the business
        /// has no "num".
        /// </summary>
        public readonly List<int> Numbers = new List<int>();
        /// <summary>As the server's own host while no business resolver plug-in is loaded: no values (null).</summary>
        public bool NoParams;
        public event ScriptPlayEventHandler ScriptPlayEnd;
        public event ScriptPlayEventHandler ScriptPlayChange;
        public event LanguageQueryEventHandler LanguageSetBeforePlay;

        public Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints)
        {
            // Every hint maps to the same two pairs, ("1", "いち") and ("2", "に"), which is why a
            // numeric variable renders twice in the first Converter test.
            return NoParams ? null : hints.ToDictionary(h => h, h => new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("1", "いち"), new KeyValuePair<string, string>("2", "に") });
        }

        public void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError)
        {
            int n = spi.Business.Data.ContainsKey("num") ? spi.Business.Data["num"] : 0;
            Numbers.Add(n);
            // For num 1 this gives folderpath/ja/v1.mp3.
            var file = Path.Combine(parameters["folderpath"], "ja", "v" + n + ".mp3");
            // Reports the mp3 with the fixed script text, then a .wav of the same name with text
            // "again", then one "en" error listing a and b. The first Converter test sees one
            // Sound_Path row per render and a single combined message.
            cbkAction(file, "ja", spi.FixedScript.ToString(), true);
            cbkAction(Path.ChangeExtension(file, ".wav"), "ja", "again", true);
            cbkError("en", new List<string> { "a", "b" });
        }

        /// <summary>
        /// Returns xml + "." + language and then "B"; the first Converter test expects these joined
        /// as "j1.ja//B".
        /// </summary>
        public List<string> ReleaveScript(string xml, string language) { return new List<string> { xml + "." + language, "B" }; }
        public bool ConvertVariable(Business business, VariablePrompt varp) { return false; }
        /// <summary>
        /// Sets result to true and returns false.
        /// </summary>
        public bool ApplyCondition(Business business, Condition condition, out bool result) { result = true; return false; }
        public bool OutputAddQueue(ScriptPlayInfo[] spi) { return false; }
        public bool OutputCancel(int lineIndex, OutputCancelMode mode) { return false; }
        public string SelectPrompt(string key, string lang, string talker) { return null; }
        public bool ReleaveScript(LanguageSet langset) { return false; }
    }

    class Keys : IPublishSource<string[]>
    {
        /// <summary>
        /// Returns k1 whatever key is asked for, so k1 is the only script key published.
        /// </summary>
        public string[] GetValue(string key) { return new[] { "k1" }; }
    }

    /// <summary>A remoting endpoint that queues what reaches it.</summary>
    class Probe : IRemotingClient
    {
        public int RemotingId { get; set; }
        public readonly BlockingCollection<object> Got = new BlockingCollection<object>();
        public void OnReceivedMessage(ReceivedMessageEventArgs e) { Got.Add(e.Message); }
        public void OnReceivedText(ReceivedTextEventArgs e) { Got.Add(e.Texts); }
        public void OnReceivedBinary(ReceivedBinaryEventArgs e) { }
        public void OnReceivedFile(ReceivedFileEventArgs e) { }
        public void OnReceivedZip(ReceivedZipEventArgs e) { }
        public void OnReceivedError(ReceivedErrorEventArgs e) { }
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }
        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }
        public void Release(IRemotingClientHost remotingHost) { }
        public void OnConnected(EventArgs e) { }
        public void OnDisconnected(EventArgs e) { }
        /// <summary>
        /// Waits up to five seconds and fails the test if nothing has arrived.
        /// </summary>
        public object Next() { object o; Assert.True(Got.TryTake(out o, 5000), "nothing arrived"); return o; }
    }

    public class BroadcastServerTests
    {
        private static readonly Assembly Server = typeof(Converter).Assembly;
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets a fresh folder name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bs" + Guid.NewGuid().ToString("N"));

        private static object Call(string type, string method, params object[] args)
        {
            // Looks up a public or non-public static method by name alone, so the name must not be
            // overloaded; out arguments come back through args.
            return Server.GetType(type).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void EntryPoint_applies_datapath_and_format_switches()
        {
            // A separate domain with the server's config file and a unique application name, so
            // the mutex name and the static state are private to this run.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ApplicationName = "BsTest" + Guid.NewGuid().ToString("N"),
                ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIM.BroadcastServer.exe.config"),
            };
            // A running service holds the service mutex, so Main returns after reading the switches.
            var held = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            var name = string.Format(@"Global\{0}.2626.sv", setup.ApplicationName.ToLower());
            // The owner thread holds the mutex until done is set, so Main sees the service as
            // already running.
            var owner = new Thread(() => { using (var m = new Mutex(true, name)) { held.Set(); done.Wait(); m.ReleaseMutex(); } });
            owner.Start();
            held.Wait();
            // Confirms the mutex cannot be taken before Main runs.
            Assert.False(new Mutex(false, name).WaitOne(0));
            var domain = AppDomain.CreateDomain("main", null, setup);
            try
            {
                // Switch names are matched regardless of case and the last /format with a value
                // wins, so "wav" then "ogg" yields "ogg"; the trailing /format with no value does
                // not change it.
                domain.SetData("args", new[] { "/DataPath", Path.Combine(_dir, "Data"), "/format", "wav", "/FORMAT", "ogg", "/format" });
                domain.DoCallBack(RunMain);
                Assert.Equal(Path.Combine(_dir, "Data"), domain.GetData("root"));
                Assert.Equal("ogg", domain.GetData("format"));
                // Main creates the data folder given by /DataPath.
                Assert.True(Directory.Exists(Path.Combine(_dir, "Data")));
            }
            finally
            {
                // The domain is unloaded before the mutex is released; Join waits until the owner
                // thread has released it.
                AppDomain.Unload(domain);
                done.Set();
                owner.Join();
            }
        }

        /// <summary>
        /// Runs inside the new domain, whose statics are separate, so it passes the resulting
        /// values back through domain data.
        /// </summary>
        private static void RunMain()
        {
            var domain = AppDomain.CurrentDomain;
            Call("IXTERIX.BroadcastServer.EntryPoint", "Main", domain.GetData("args"));
            domain.SetData("root", IXTERIX.Common.Constz.Folder.ProgramDataRoot);
            domain.SetData("format", IXTERIX.Common.Constz.SoundFileFormat);
        }

        [Fact]
        public void Converter_waits_for_script_titles_then_writes_sound_paths_and_languages()
        {
            var converter = new Converter();
            var host = new FakeHost();
            converter.SetScripts(new List<Script>
            {
                new Script(XElement.Parse("<script key='k1' title='T1'><languageset lang='ja'><prompt key='p.l.ja.f1'>x</prompt><variable key='num' hint='numeric' digit='2'>n</variable></languageset></script>")),
                new Script(XElement.Parse("<script key='k2' title='T2'><languageset lang='ja'><prompt key='p.l.ja.f2'>y</prompt></languageset></script>")),
            });
            // LoadPlugins keeps a plug-in only once it reports IsInitialized, and hands a play manager its host.
            Assert.IsAssignableFrom<IPlayManagerServer>(converter);
            Assert.Equal(600, converter.Id);
            // IsInitialized turns true once a publisher for "script_title" joins.
            Assert.False(converter.IsInitialized);
            PubSubCenter.Join("script_title", new Keys());
            Assert.True(converter.IsInitialized);

            var db = Path.Combine(_dir, "mp3", "MBS.db");
            // With no host set and no folder for the database, Begin creates no file.
            converter.Begin(db, null);
            Assert.False(File.Exists(db));
            converter.Release(host);
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            using (var con = new SQLiteConnection("Data Source=" + db))
            {
                con.Open();
                // Category_Script gets two rows. Sound_Path has only a "stale" column, and the
                // later query reads path, filename and the other columns, so Begin must rebuild
                // it.
                Exec(con, "CREATE TABLE Category_Script (pk_id INTEGER PRIMARY KEY, lang_ja TEXT, lang_en TEXT); INSERT INTO Category_Script (lang_ja, lang_en) VALUES ('j1', 'e1'), ('j2', 'e2'); CREATE TABLE Sound_Path (stale TEXT)");
            }
            var messages = new List<string>();

            converter.Begin(db, messages.Add);

            // only k1 renders, once per value of its variable, cast from the numeric hint
            Assert.Equal(new[] { 1, 2 }, host.Numbers);
            // FakeHost's "en" error becomes one message with the script key, the language and each
            // item in brackets.
            Assert.Equal(new[] { "一つの区切り単位に複数の可変部が含まれています\u21D2 [k1] [en]{ [a] [b]}" }, messages);
            using (var con = new SQLiteConnection("Data Source=" + db))
            {
                con.Open();
                var rows = Rows(con, "SELECT path, filename, lang, txt, id, cond FROM Sound_Path ORDER BY pk_id");
                Assert.Equal(2, rows.Count);
                // The row for num 1 has folder "ja", file v1.mp3, text as prompt "x" plus the
                // value text "いち", and id as the SHA-256 of language plus text, "jaxいち"; cond is
                // empty.
                Assert.Equal(new[] { "ja", "v1.mp3", "ja", "xいち", IXTERIX.Common.SharedFunction.GetSha256("jaxいち"), "" }, rows[0]);
                Assert.Equal("v2.mp3", rows[1][1]);
                var langs = Rows(con, "SELECT lang_ja, lang_en FROM Category_Script ORDER BY pk_id");
                // Each language cell is rewritten from ReleaveScript's result, so "j1" in lang_ja
                // becomes "j1.ja//B".
                Assert.Equal(new[] { "j1.ja//B", "e1.en//B" }, langs[0]);
                Assert.Equal(new[] { "j2.ja//B", "e2.en//B" }, langs[1]);
            }
        }

        [Fact]
        public void Converter_joins_and_renders_each_script_once_when_no_resolver_enumerates_values()
        {
            var converter = new Converter();
            // EnumVariableParams then returns null, as when no business resolver is loaded.
            var host = new FakeHost { NoParams = true };
            converter.SetScripts(new List<Script> { new Script(XElement.Parse("<script key='k1'><languageset lang='ja'><variable key='num' hint='numeric'>n</variable></languageset></script>")) });
            converter.Release(host);
            converter.Begin(Path.Combine(_dir, "MBS.db"), null);
            // Renders once with no "num" in the business, so FakeHost records 0.
            Assert.Equal(new[] { 0 }, host.Numbers);
        }

        private static void Exec(SQLiteConnection con, string sql)
        {
            using (var command = new SQLiteCommand(sql, con)) command.ExecuteNonQuery();
        }

        private static List<string[]> Rows(SQLiteConnection con, string sql)
        {
            var rows = new List<string[]>();
            using (var command = new SQLiteCommand(sql, con))
            using (var reader = command.ExecuteReader())
                while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetString(i)).ToArray());
            return rows;
        }

        [Fact]
        public void Listener_serves_supervisor_file_loader_and_sound_cache()
        {
            var root = Path.Combine(_dir, "root");
            var remote = Server.GetType("IXTERIX.BroadcastServer.Server+Remote");
            // Reads the static, non-public Host field of the nested Server+Remote type.
            var host = (RemotingServerHost)remote.GetField("Host", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The root is redirected before files are written, so the file loader serves a.xml
            // from it.
            IXTERIX.Common.Constz.Folder.OverrideProgramDataRoot(root);
            File.WriteAllText(Path.Combine(root, "a.xml"), "<a/>");
            // as Broadcaster.ConstructForSound registers them
            var sound = new SoundCacheServer { SoundFolders = Constz.Folder.SoundRoots, SoundFileExtentions = IXTERIX.Common.Constz.SoundFileExtentions };
            // A file under SoundUser is what the sound cache's data reply must list.
            File.WriteAllText(Path.Combine(Constz.Folder.SoundUser, "a.wav"), "");
            host.RegisterServer(sound);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // Port 0 lets the OS pick a free port, which is released again for the host to listen
            // on.
            probe.Stop();

            using (var client = new RemotingClientHost())
            {
                var files = new BlockingCollection<FileEventArgs>();
                var loader = new FileLoaderClient(Path.Combine(_dir, "client"));
                loader.FileArrived += (s, e) => files.Add(e);
                var supervisor = new Probe { RemotingId = 0 };
                // Replies are routed by RemotingId, so supervisor answers reach the probe with id
                // 0 and sound cache answers reach the one with id 15.
                var cache = new Probe { RemotingId = 15 };
                client.RegisterClient(loader);
                client.RegisterClient(supervisor);
                client.RegisterClient(cache);
                host.Listen("127.0.0.1", port);
                client.Connect("127.0.0.1", port);

                client.SendMessage(supervisor, (int)IXTERIX.Broadcasting.Supervisor.MessageCode.EchoRequest);
                // The supervisor answers an echo request with the Echo code.
                Assert.Equal((int)IXTERIX.Broadcasting.Supervisor.MessageCode.Echo, supervisor.Next());
                client.SendMessage(cache, (int)IXTERIX.Broadcasting.SoundCache.MessageCode.DataRequest);
                // The sound cache answers a data request with an array of file names.
                Assert.Contains("a.wav", (string[])cache.Next());
                loader.FileRequest("a.xml");
                FileEventArgs file;
                Assert.True(files.TryTake(out file, 5000));
                // a.xml is requested relative to the redirected root and arrives as its UTF-8
                // bytes.
                Assert.Equal("<a/>", System.Text.Encoding.UTF8.GetString(file.FileData));
            }
            // The host is disposed only after the client has closed.
            host.Dispose();
        }

        [Fact]
        public void SharedFunction_time_helpers()
        {
            const string type = "IXTERIX.BroadcastServer.SharedFunction";
            // Each of these is an HHMM number below 2400 with minutes under 60; the out value
            // equals the text read as an int.
            foreach (var s in new[] { "0", "915", "2359" })
            {
                var args = new object[] { s, 0 };
                Assert.True((bool)Call(type, "TryParseToTimeNumber", args));
                Assert.Equal(int.Parse(s), args[1]);
            }
            // These fail: "960" has 60 minutes, "2400" is out of range, and the negative,
            // colon-form and null inputs are rejected.
            foreach (var s in new[] { "960", "2400", "-1", "9:15", null })
                Assert.False((bool)Call(type, "TryParseToTimeNumber", s, 0));

            // start inclusive, end exclusive, and an end past 2400 wraps after midnight
            Assert.True((bool)Call(type, "IsTimeNumberInRange", 900, 900, 1200));
            Assert.False((bool)Call(type, "IsTimeNumberInRange", 1200, 900, 1200));
            // A range of 2300 to 2700 covers 23:00 until 03:00 the next morning, so 130 and 2330
            // are inside and 300 is not.
            Assert.True((bool)Call(type, "IsTimeNumberInRange", 130, 2300, 2700));
            Assert.True((bool)Call(type, "IsTimeNumberInRange", 2330, 2300, 2700));
            Assert.False((bool)Call(type, "IsTimeNumberInRange", 300, 2300, 2700));

            var d = DateTime.Now.AddMinutes(-90);
            // Spans under a day show hours with one decimal, so 90 minutes gives "1.5時間前".
            Assert.Equal(string.Format("{0:yyyy/MM/dd H:mm:ss} (1.5時間前)", d), Call(type, "GetDatetimeAndSpanString", d));
            // Spans under a year are shown in days and longer ones in years, each with one
            // decimal.
            Assert.EndsWith("(2.0日前)", (string)Call(type, "GetDatetimeAndSpanString", DateTime.Now.AddDays(-2)));
            Assert.EndsWith("(1.0年前)", (string)Call(type, "GetDatetimeAndSpanString", DateTime.Now.AddDays(-365)));
            // Spans under an hour show whole minutes.
            Assert.EndsWith("(5分前)", (string)Call(type, "GetDatetimeAndSpanString", DateTime.Now.AddMinutes(-5)));
        }
    }
}
