/*
 * Tests for the broadcasting components. Each test registers server-side parts on a
 * RemotingServerHost and client-side parts on a RemotingClientHost. It then connects the two over
 * loopback on a port chosen in the constructor, and polls with WaitFor until the asynchronous
 * replies or events have arrived. The tests cover the file loader, script syncer, supervisor,
 * sound cache, plugin discovery and the ScheduleInfo rules. Every test gets its own temp folder,
 * hosts and port, and Dispose closes the client before the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.ScriptSyncer;
using IXTERIX.Broadcasting.Supervisor;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Net;
using IXTERIX.Plugin;
using IXTERIX.Plugin.HostTool;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using IXTERIX.Timers;
using Xunit;

namespace Broadcasting.Tests
{
    /// <summary>A public plug-in class that FindPlugins discovers in a copy of this assembly.</summary>
    public class FakePlugin : IBroadcastPlugin
    {
        /// <summary>
        /// Members return fixed values or do nothing, so discovery and creation can be tested
        /// without real plug-in behaviour.
        /// </summary>
        public int Id => 1;
        public int SortOrder => 1;
        /// <summary>
        /// Left settable and unset here; the discovery test expects it to be non-null after
        /// PluginInfo.CreateInstance, so creation must assign it.
        /// </summary>
        public string Icon { get; set; }
        public IXTERIX.Util.AssemblyInfo AssemblyInfo => null;
        public bool IsInitialized => true;
        public void Prepare() { }
        public void Initialize() { }
        public void Release(IBroadcastPluginHost host) { }
        public void Activate() { }
        public bool Close() => true;
        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results) => false;
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so no state or port is shared between tests.
    /// </summary>
    public class BroadcastingTests : IDisposable
    {
        /// <summary>
        /// "bt" plus a hyphen-free GUID gives every instance a unique folder under the temp path.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bt" + Guid.NewGuid().ToString("N"));
        private readonly RemotingServerHost _server = new RemotingServerHost();
        private readonly RemotingClientHost _client = new RemotingClientHost();
        private readonly int _port;

        public BroadcastingTests()
        {
            Directory.CreateDirectory(_dir);
            // Binding to port 0 lets the OS pick a free loopback port; the probe is stopped at
            // once so the remoting server can bind that port later.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        public void Dispose()
        {
            // The client is closed before the server it is connected to.
            _client.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// The server must listen before the client connects. Each test registers its components on
        /// both hosts before calling this.
        /// </summary>
        private void Connect()
        {
            _server.Listen("127.0.0.1", _port);
            _client.Connect("127.0.0.1", _port);
        }

        /// <summary>
        /// Polls up to 100 times with 50 ms sleeps, about 5 s in all, then asserts once more, so a
        /// reply that never comes fails the test instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void FileLoader_answers_file_request_and_unpacks_plugins()
        {
            // Server tree: a plain file a.xml and a plug-in folder P1 with a DataShared subfolder,
            // to check that nested folders are carried over.
            var root = Path.Combine(_dir, "server");
            Directory.CreateDirectory(Path.Combine(root, "Plugins", "P1", "DataShared"));
            File.WriteAllText(Path.Combine(root, "a.xml"), "<a/>");
            File.WriteAllText(Path.Combine(root, "Plugins", "P1", "P1.dll"), "dll");
            File.WriteAllText(Path.Combine(root, "Plugins", "P1", "DataShared", "d.xml"), "<d/>");
            var local = Path.Combine(_dir, "client");
            Directory.CreateDirectory(local);
            _server.RegisterServer(new FileLoaderServer(root));
            var loader = new FileLoaderClient(local);
            var arrived = new List<FileEventArgs>();
            // The handler may run on a network thread, so the list is locked on every access.
            loader.FileArrived += (s, e) => { lock (arrived) arrived.Add(e); };
            _client.RegisterClient(loader);
            Connect();

            // Three requests, one naming a file that does not exist, so exactly three FileArrived
            // events are expected.
            loader.FileRequest("a.xml");
            loader.FileRequest("missing.xml");
            loader.PluginRequest("Plugins");
            WaitFor(() => { lock (arrived) return arrived.Count == 3; });

            // FileData holds the raw file bytes, so decoding them as UTF-8 gives back the written
            // text.
            Assert.Equal("<a/>", System.Text.Encoding.UTF8.GetString(arrived.Single(a => a.FileInfo == "a.xml").FileData));
            // A missing file still gets an answer, with null data.
            Assert.Null(arrived.Single(a => a.FileInfo == "missing.xml").FileData);
            // A plug-in request is not only reported: the folder tree, DataShared included, is
            // unpacked under the client's local folder.
            Assert.Equal("<d/>", File.ReadAllText(Path.Combine(local, "Plugins", "P1", "DataShared", "d.xml")));
        }

        [Fact]
        public void FileLoader_answers_a_missing_plugin_folder_and_sends_theme_globalization()
        {
            var root = Path.Combine(_dir, "server");
            // The root has no Plugins folder at all, so the plug-in request below must be answered
            // as missing.
            Directory.CreateDirectory(root);
            // The theme zip has Globalization entries both at its root and nested under Theme/,
            // plus a plain file.
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddDirectoryByName("Globalization");
                zip.AddEntry("Globalization/ja.csv", "j");
                zip.AddEntry("Theme/Globalization/en.csv", "e");
                zip.AddEntry("a.xml", "<a/>");
                zip.Save(Path.Combine(root, "Theme.zip"));
            }
            var loader = new FileLoaderClient(Path.Combine(_dir, "client"));
            var arrived = new List<FileEventArgs>();
            loader.FileArrived += (s, e) => { lock (arrived) arrived.Add(e); };
            _server.RegisterServer(new FileLoaderServer(root));
            _client.RegisterClient(loader);
            Connect();

            loader.PluginRequest("Plugins");
            loader.ResouceDictionaryRequest("Theme.zip");
            WaitFor(() => { lock (arrived) return arrived.Count == 2; });

            // A missing plug-in folder is answered under its requested name with null data.
            Assert.Null(arrived.Single(a => a.FileInfo == "Plugins").FileData);
            // The returned zip is expected to hold Theme/Globalization/en.csv as
            // Globalization/en.csv, next to Globalization/ja.csv and a.xml, with no bare directory
            // entry. Ordinal sorting makes the comparison independent of entry order.
            using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(arrived.Single(a => a.FileInfo == "Theme.zip").FileData)))
                Assert.Equal(new[] { "Globalization/en.csv", "Globalization/ja.csv", "a.xml" }, zip.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ScriptSyncer_pushes_scripts_and_changes_to_client()
        {
            var server = new ScriptSyncerServer();
            _server.RegisterServer(server);
            // Scripts are loaded before the client connects; the second script has no key.
            server.LoadXml("<aim><scripts><script key='k1' title='T1'><languageset lang='ja'><prompt key='p.l.ja.f1'>x</prompt></languageset></script><script title='nokey'/></scripts></aim>", null);
            var client = new ScriptSyncerClient();
            int changes = 0;
            // Interlocked, because the event can fire on another thread than the test.
            client.ScriptChanged += (s, e) => Interlocked.Increment(ref changes);
            _client.RegisterClient(client);
            Connect();

            // k1 reaches the client only through a push after Connect, so the test waits for it.
            WaitFor(() => client.ContainsKey("k1"));
            var script = client.Get("k1");
            Assert.Equal("T1", script.Title);
            // The pushed script keeps its nesting: a LanguageSet whose first child is still a
            // Prompt.
            Assert.IsType<Prompt>(((LanguageSet)script.SubItems[0]).SubItems[0]);
            // Only one script arrives, so the keyless script is not synced.
            Assert.Single(client.GetList());

            // Registering on the server after the connection is up must reach the
            // already-connected client.
            server.Register(new Script(XElement.Parse("<script key='k2'/>")));
            WaitFor(() => client.ContainsKey("k2"));
            // At least one change for k1 and one for k2; ">=" leaves room for further events.
            Assert.True(changes >= 2);
        }

        [Fact]
        public void Supervisor_answers_host_request_and_calibrates_client_clock()
        {
            _server.RegisterServer(new SupervisorServer());
            // The client calibrates this ClockSource, which is started later to read its time.
            var supervisor = new SupervisorClient { ClockControlForCalibration = new ClockSource() };
            _client.RegisterClient(supervisor);
            Connect();

            using (var udp = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without a timeout, Receive would block forever if no reply came.
                udp.Client.ReceiveTimeout = 3000;
                var request = IXTERIX.Net.Udp.UdpClient.GenerateMessage(0, (int)IXTERIX.Broadcasting.Supervisor.MessageCode.HostRequest);
                // A raw UDP datagram is sent to the same port number the remoting server listens
                // on.
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, _port));
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.NotEmpty(udp.Receive(ref from));
                // The reply comes from that same port, so the supervisor answers UDP on the
                // remoting port.
                Assert.Equal(_port, from.Port);
            }

            var ticks = new List<DateTime>();
            var probe = new TickProbe(ticks);
            supervisor.ClockControlForCalibration.Register(probe);
            supervisor.ClockControlForCalibration.Start();
            WaitFor(() => { lock (ticks) return ticks.Count > 0; });
            // After calibration, the first tick's SignalTime must lie within ±5 s of the local
            // clock.
            lock (ticks) Assert.InRange((ticks[0] - DateTime.Now).TotalSeconds, -5, 5);
        }

        /// <summary>
        /// Collects the SignalTime of every tick; the list is locked because ticks arrive on a
        /// timer thread.
        /// </summary>
        private class TickProbe : IXTERIX.IClockSupport
        {
            private readonly List<DateTime> _ticks;
            public TickProbe(List<DateTime> ticks) { _ticks = ticks; }
            public bool Allways => true;
            public void ClockTick(object sender, TickEventArgs e) { lock (_ticks) _ticks.Add(e.SignalTime); }
        }

        [Fact]
        public void SoundCache_gives_sounds_by_prompt_key_in_the_requested_format()
        {
            var folder = Path.Combine(_dir, "Sound");
            // Folder layout sys/l/ja under the sound folder gives the dotted key sys.l.ja.gate.
            Directory.CreateDirectory(Path.Combine(folder, "sys", "l", "ja"));
            using (var w = new NAudio.Wave.WaveFileWriter(Path.Combine(folder, "sys", "l", "ja", "gate.wav"), new NAudio.Wave.WaveFormat(8000, 16, 1)))
            {
                // 1600 bytes are 800 16-bit mono samples, and at 8000 Hz that is 0.1 s.
                w.Write(new byte[1600], 0, 1600); // 0.1 s
            }
            // Not a sound file, so it must be ignored by name lookup and by GetFiles.
            File.WriteAllText(Path.Combine(folder, "note.txt"), "x");
            // The second folder does not exist and must not break the lookup.
            var cache = new IXTERIX.Broadcasting.SoundCache.SoundCacheServer { SoundFolders = new[] { folder, Path.Combine(_dir, "none") }, SoundFileExtentions = IXTERIX.Common.Constz.SoundFileExtentions };

            // The request asks for 16 kHz stereo, which differs from the 8 kHz mono file, so the
            // cache has to convert.
            Assert.True(cache.RequestSound("sys.l.ja.gate", 16000, 2));
            using (var r = new NAudio.Wave.WaveFileReader(new MemoryStream(cache.GetSound("sys.l.ja.gate", 16000, 2))))
            {
                Assert.Equal(new NAudio.Wave.WaveFormat(16000, 16, 2), r.WaveFormat);
                // The duration survives resampling and channel change within ±10 ms.
                Assert.InRange(r.TotalTime.TotalMilliseconds, 90, 110);
            }
            Assert.False(cache.RequestSound("note", 16000, 2));
            Assert.Null(cache.GetSound("sys.l.ja.none", 16000, 2));
            // Only gate.wav counts: the .txt file and the missing folder add nothing.
            Assert.Single(cache.GetFiles());
        }

        [Fact]
        public void PluginInfo_finds_and_creates_plugin_in_sub_folder()
        {
            var sub = Path.Combine(_dir, "Plugins", "Fake");
            Directory.CreateDirectory(sub);
            // Copying this test assembly gives a real DLL that contains FakePlugin.
            File.Copy(typeof(FakePlugin).Assembly.Location, Path.Combine(sub, "Fake.dll"));
            // A plug-in folder with no DLL in it must not yield an entry.
            Directory.CreateDirectory(Path.Combine(_dir, "Plugins", "Empty"));

            var found = PluginInfo<IBroadcastPlugin>.FindPlugins(Path.Combine(_dir, "Plugins"), Path.Combine(_dir, "none"));

            // Exactly one is found; FakePlugin is the only IBroadcastPlugin class in this file.
            var info = Assert.Single(found);
            Assert.Equal(typeof(FakePlugin).FullName, info.ClassName);
            var plugin = info.CreateInstance();
            Assert.NotNull(plugin.Icon);
        }

        [Fact]
        public void ScheduleInfo_rules()
        {
            var biz = new Business { Key = "Traffic" };
            // 22:00 to 01:30 crosses midnight: 3.5 h = 12600 s.
            var late = new ScheduleInfo("22:00", "01:30", null, new[] { "ja", "en", "xx" }, "k", biz, false, 3, 400, null);
            var early = new ScheduleInfo("22:00", "23:00:30", null, null, null, null, true, -1, 10, null);

            // across midnight from the offset
            Assert.Equal(12600, late.AnalysisTime);
            // 22:00 to 23:00:30 is 3600 + 30 = 3630 s.
            Assert.Equal(3630, early.AnalysisTime);
            // The unrecognised "xx" turns into null in the language list.
            Assert.Equal(new[] { "ja", "en", null }, late.LangList);
            // Count 3 with 400 and count -1 with 10 give these two display strings.
            Assert.Equal("3回/なし", late.Interval);
            Assert.Equal("∞/10秒", early.Interval);
            Assert.Equal("放送内容取得不可", early.Notify);
            // The constructor writes its ScheduleId into the Business data under "ScheduleId".
            Assert.Equal(late.ScheduleId, (Guid)biz.Data["ScheduleId"]);

            // ordering by start time, then numeric gates
            var a = new ScheduleInfo(DateTime.Today.AddHours(8), null, "10", "x", null);
            var b = new ScheduleInfo(DateTime.Today.AddHours(8), null, "9", "y", null);
            var c = new ScheduleInfo(DateTime.Today.AddHours(8), null, null, "z", null);
            var list = new List<ScheduleInfo> { c, a, b };
            list.Sort();
            Assert.Equal(new[] { b, a, c }, list);

            var packed = a.ToBusiness();
            // ToBusiness stores the start date under "time.24h" and the destination under
            // "Destination".
            Assert.Equal(a.StartDate, (DateTime)packed.Data["time.24h"]);
            Assert.Equal("x", (string)packed.Data["Destination"]);

            // a schedule that a view listens to still deep-copies
            late.PropertyChanged += (s, e) => { };
            late.IsEventCancelPropertyChanged += (s, e) => { };
            var copy = late.DeepCopy();
            // The copy keeps the same ScheduleId; no new id is made.
            Assert.Equal(late.ScheduleId, copy.ScheduleId);
            Assert.Equal(12600, copy.AnalysisTime);
        }
    }
}
