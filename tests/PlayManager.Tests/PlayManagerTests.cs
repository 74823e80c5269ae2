/*
 * Tests the broadcast play manager plugin by driving it as the touch UI would, over a real
 * loopback remoting connection. FakeHost takes the broadcast server's side, recording queued
 * plays, cancels and released languages. Listener is the touch UI endpoint and records every
 * binary reply. Each test instance points the program data root at its own temp folder,
 * initializes the plugin, and connects Listener to the plugin. Dispose tears all of this down,
 * clears the script-text setting and deletes the settings file. Settings are reached by reflection
 * through static fields of the plugin's Settings class, so they persist between tests in one
 * domain. One test reloads them in a fresh AppDomain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using IXTERIX.Settings;
using Plugin.PlayManager.Default.Broadcast;
using Xunit;

namespace PlayManager.Tests
{
    /// <summary>The broadcast server's side of the play manager: line out, prompt selection, variables.</summary>
    public class FakeHost : IPlayManagerServerHost
    {
        /// <summary>
        /// The value OutputAddQueue returns. Setting it to false makes the line refuse plays.
        /// </summary>
        public bool Accept = true;
        public readonly List<ScriptPlayInfo[]> Queued = new List<ScriptPlayInfo[]>();
        public readonly List<OutputCancelMode> Cancels = new List<OutputCancelMode>();
        public readonly List<string> Releaved = new List<string>();
        public event ScriptPlayEventHandler ScriptPlayEnd;
        public event ScriptPlayEventHandler ScriptPlayChange;
        public event LanguageQueryEventHandler LanguageSetBeforePlay;

        /// <summary>
        /// Locked because the plugin calls in from remoting threads while the test reads the list.
        /// </summary>
        public bool OutputAddQueue(ScriptPlayInfo[] spi) { lock (Queued) Queued.Add(spi); return Accept; }
        public bool OutputCancel(int lineIndex, OutputCancelMode mode) { lock (Cancels) Cancels.Add(mode); return true; }
        public void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError) { }
        /// <summary>
        /// Returns "sel:" plus the key, so tests can see that prompt resolution went through the
        /// host.
        /// </summary>
        public string SelectPrompt(string key, string lang, string talker) { return "sel:" + key; }
        public bool ReleaveScript(LanguageSet langset) { Releaved.Add(langset.Language); return true; }
        public Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints) { return null; }
        public List<string> ReleaveScript(string xml, string language) { return null; }
        /// <summary>
        /// Fills each variable from the business data under the variable's key. Every condition is
        /// reported as true.
        /// </summary>
        public bool ConvertVariable(Business business, VariablePrompt varp) { varp.RealText = (string)business.Data[varp.Key]; return true; }
        public bool ApplyCondition(Business business, Condition condition, out bool result) { result = true; return true; }
        /// <summary>
        /// Raises ScriptPlayEnd on the calling thread, the way the line reports a finished play, so
        /// the plugin reacts before End returns.
        /// </summary>
        public void End(ScriptPlayInfo[] spis) { ScriptPlayEnd(this, new ScriptPlayEventArgs(spis)); }
    }

    /// <summary>The touch UI's end of the wire (remoting id 500), keeping every binary message.</summary>
    public class Listener : IRemotingClient, ISubscriber<bool>
    {
        public IRemotingClientHost Host;
        public readonly List<KeyValuePair<int, byte[]>> Got = new List<KeyValuePair<int, byte[]>>();
        public bool? FadeOut;
        public int RemotingId { get { return 500; } }
        /// <summary>
        /// The client host is handed over here, and tests use it to send messages as the touch UI.
        /// </summary>
        public void Release(IRemotingClientHost remotingHost) { Host = remotingHost; }
        public void OnConnected(EventArgs e) { }
        public void OnDisconnected(EventArgs e) { }
        /// <summary>
        /// Received on a network thread and read by the test through All, so both lock Got.
        /// </summary>
        public void OnReceivedBinary(ReceivedBinaryEventArgs e) { lock (Got) Got.Add(new KeyValuePair<int, byte[]>(e.Message, e.Data)); }
        public void OnReceivedMessage(ReceivedMessageEventArgs e) { }
        public void OnReceivedText(ReceivedTextEventArgs e) { }
        public void OnReceivedFile(ReceivedFileEventArgs e) { }
        public void OnReceivedZip(ReceivedZipEventArgs e) { }
        public void OnReceivedError(ReceivedErrorEventArgs e) { }
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }
        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }
        public void Receive(string key, bool value) { FadeOut = value; }
        /// <summary>
        /// Returns a snapshot of every payload received under one message code, in arrival order.
        /// </summary>
        public byte[][] All(int message) { lock (Got) return Got.Where(kv => kv.Key == message).Select(kv => kv.Value).ToArray(); }
    }

    public class PlayManagerTests : IDisposable
    {
        // wire numbers of the touch side (Touch.TouchPlugin.MessageCode)
        private const int STATUS = 1, START = 2, STOPSTATUS = 3, STOP = 4, SETTINGSTATUS = 5, STOPBEHAVIOR = 6, SETFADEOUT = 10;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pm" + Guid.NewGuid().ToString("N"));
        private readonly RemotingServerHost _server = new RemotingServerHost();
        private readonly RemotingClientHost _client = new RemotingClientHost();
        private readonly FakeHost _host = new FakeHost();
        private readonly Listener _listener = new Listener();
        private readonly BroadcastPlugin _plugin = new BroadcastPlugin();
        private readonly List<ScriptPlayEventArgs> _ended = new List<ScriptPlayEventArgs>();

        public PlayManagerTests()
        {
            Directory.CreateDirectory(_dir);
            // Redirects the program data root so that files the plugin writes, such as script
            // logs, land in this test's folder.
            IXTERIX.Common.Constz.Folder.OverrideProgramDataRoot(_dir);
            _plugin.Initialize();
            _plugin.Release(_host);
            _plugin.ScriptPlaySessionEnd += (s, e) => _ended.Add(e);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.RegisterServer(_plugin);
            _client.RegisterClient(_listener);
            // The server listens before the client connects. The listener's Host is only set once
            // the client host releases it.
            _server.Listen("127.0.0.1", port);
            _client.Connect("127.0.0.1", port);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            // The settings are static, so ScriptText is cleared to stop later tests in this run
            // from writing script logs.
            Setting<Dictionary<string, string>>("ScriptText").Value = null;
            File.Delete(Path.ChangeExtension(typeof(BroadcastPlugin).Assembly.Location, ".setting"));
            // Files still held open make deletion fail, so an IOException here is ignored.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static HistoryValue<T> Setting<T>(string name)
        {
            // Reads a public static field of the plugin's Settings class by name. A wrong T fails
            // the cast and throws.
            return (HistoryValue<T>)typeof(BroadcastPlugin).Assembly.GetType("Plugin.PlayManager.Default.Settings").GetField(name).GetValue(null);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 100 × 50 ms = 5 seconds, then asserts once more so a timeout fails the
            // test.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        /// <summary>Sends Play as the touch UI does and returns the array the line was handed.</summary>
        private ScriptPlayInfo[] Play(int repeat, int interval)
        {
            // The ja set holds a tts, a prompt and a station variable. The en set holds only a
            // tts, which tests later expect to stay out of the logs.
            var script = new Script(XElement.Parse("<script key='s1' title='T'><languageset lang='ja'><tts>こんにちは</tts><prompt key='p.l.ja.f1'/><variable key='v1' hint='station'/></languageset><languageset lang='en'><tts>Hello</tts></languageset></script>"));
            var business = new Business { Key = "Traffic" };
            business.Data["v1"] = "東京";
            var spi = new ScriptPlayInfo(script, PlayPriority.Normal, Guid.NewGuid(), new List<string> { "ja" }) { Business = business, Repeat = repeat, Interval = interval };
            // Counts taken before sending, so the wait below sees only this call's effect.
            int queued = _host.Queued.Count, ended = _ended.Count;
            _listener.Host.SendBinary(_listener, START, new[] { spi }.ToBinary());
            // With Accept false, the plugin is expected to end the session as well, so the wait
            // also accepts an increase in ended sessions.
            WaitFor(() => _host.Queued.Count > queued && (_host.Accept || _ended.Count > ended));
            return _host.Queued.Last();
        }

        private void End(ScriptPlayInfo[] spis, int playCount, ScriptPlayResult result)
        {
            // Sets the play count and a result on the first entry before raising the end, as the
            // line does when a pass finishes.
            spis[0].PlayCount = playCount;
            spis[0].AddHistory(result);
            _host.End(spis);
        }

        [Fact]
        public void Play_resolves_each_script_through_the_host_and_queues_it()
        {
            var script = Play(1, 0)[0].FixedScript;

            Assert.Equal("sel:p.l.ja.f1", script.EnumDescendants().OfType<Prompt>().Single().ResolvedKey);
            Assert.Equal("東京", script.EnumDescendants().OfType<VariablePrompt>().Single().RealText);
            // Both language sets are released, in script order, even though only ja was requested.
            Assert.Equal(new[] { "ja", "en" }, _host.Releaved);
            Assert.True(_plugin.IsNowPlaying(0));
            Assert.Equal(new[] { "ja" }, Setting<List<string>>("LastLanguages").Value);
            WaitFor(() => _listener.All(STATUS).Any(d => d.FromBinary<ConcurrentDictionary<int, ScriptPlayInfo[]>>().ContainsKey(0)));
        }

        [Fact]
        public void Play_the_line_refuses_ends_the_session()
        {
            _host.Accept = false;
            Play(2, 0);

            // A refused queue ends the session once, even though two repeats were asked for.
            Assert.Single(_ended);
            Assert.False(_plugin.IsNowPlaying(0));
        }

        [Fact]
        public void Repeat_queues_again_after_the_interval_until_the_count_is_played()
        {
            var spis = Play(2, 1);
            End(spis, 1, ScriptPlayResult.OK);
            // Right after the first pass, the 1-second interval has not passed, so the tick queues
            // nothing.
            _plugin.ClockTick(this, new TickEventArgs(DateTime.Now, false));
            Assert.Single(_host.Queued);
            Assert.Empty(_ended);

            // Sleeping past the interval makes the next tick queue the second pass.
            Thread.Sleep(1100);
            _plugin.ClockTick(this, new TickEventArgs(DateTime.Now, false));
            Assert.Equal(2, _host.Queued.Count);

            // The play count now equals Repeat (2), so the session ends and the line stops
            // playing.
            End(spis, 2, ScriptPlayResult.OK);
            Assert.Single(_ended);
            Assert.False(_plugin.IsNowPlaying(0));

            // an endless repeat ends when a play fails
            End(Play(-1, 0), 1, ScriptPlayResult.PlayerError);
            Assert.Equal(2, _ended.Count);
        }

        [Fact]
        public void Repeat_queues_only_the_line_that_is_due()
        {
            var spis = Play(2, 1);
            var other = new ScriptPlayInfo(spis[0].FixedScript, PlayPriority.Normal, Guid.NewGuid(), new List<string> { "ja" }) { Business = spis[0].Business, Repeat = 1, LineIndex = 1 };
            _listener.Host.SendBinary(_listener, START, new[] { other }.ToBinary());
            WaitFor(() => _plugin.IsNowPlaying(1));
            End(spis, 1, ScriptPlayResult.OK);

            Thread.Sleep(1100);
            _plugin.ClockTick(this, new TickEventArgs(DateTime.Now, false));
            // line 1 is still on air and is not queued again
            Assert.Equal(3, _host.Queued.Count);
        }

        [Fact]
        public void Stop_cancels_the_line_by_stop_behavior()
        {
            Action<bool> stop = withRemote =>
            {
                int n = _host.Cancels.Count;
                // The STOP payload is the line index as a 4-byte int, followed by the remote flag
                // as a 4-byte int, 1 or 0.
                _listener.Host.SendBinary(_listener, STOP, BitConverter.GetBytes(0).Concat(BitConverter.GetBytes(withRemote ? 1 : 0)).ToArray());
                WaitFor(() => _host.Cancels.Count > n);
            };
            Setting<int>("LastStopBehavior").Value = 1;
            var spis = Play(-1, 0);

            stop(false);
            stop(false);
            // The first stop uses the saved stop behavior (1), a second stop of the same line goes
            // through as Immediate, and the remote flag gives WithRemote.
            stop(true);
            Assert.Equal(new[] { OutputCancelMode.LastStopBehavior, OutputCancelMode.Immediate, OutputCancelMode.WithRemote }, _host.Cancels.ToArray());
            Assert.Equal(new[] { 0 }, _plugin.GetStopPlayingLineIndexes());
            // Each stop is expected to send a STOPSTATUS update back.
            WaitFor(() => _listener.All(STOPSTATUS).Length >= 3);

            // a stopped line does not repeat
            End(spis, 1, ScriptPlayResult.OK);
            Assert.Single(_ended);

            // while waiting for the next repeat, stop ends the session without a cancel
            End(Play(-1, 30), 1, ScriptPlayResult.OK);
            // With the interval at 30 seconds, the line is between passes, and StopPlaying ends
            // the session without any new cancel.
            _plugin.StopPlaying(0, false);
            Assert.Equal(2, _ended.Count);
            Assert.Equal(3, _host.Cancels.Count);
        }

        [Fact]
        public void Settings_messages_are_saved_and_sent_back()
        {
            PubSubCenter.Join<bool>("fadeout", _listener);
            // Text codes 7, 8, 9, 11 and 12 carry the languages, repeat, interval, script interval
            // and interval pitch checked below.
            _listener.Host.SendText(_listener, 7, new[] { "en", "ko" });
            _listener.Host.SendText(_listener, 8, "3");
            _listener.Host.SendText(_listener, 9, "30");
            _listener.Host.SendText(_listener, 11, "25");
            _listener.Host.SendText(_listener, 12, "10");
            _listener.Host.SendBinary(_listener, STOPBEHAVIOR, BitConverter.GetBytes(1));
            _listener.Host.SendBinary(_listener, SETFADEOUT, BitConverter.GetBytes(true));
            // The fade-out flag reaches the listener through the "fadeout" publish key it joined,
            // so the wait also shows all earlier messages were handled.
            WaitFor(() => _listener.FadeOut == true);

            Assert.Equal(new[] { "en", "ko" }, Setting<List<string>>("LastLanguages").Value);
            Assert.Equal(3, Setting<int>("LastRepeat").Value);
            Assert.Equal(30, Setting<int>("LastInterval").Value);
            Assert.Equal(25, Setting<int>("ScriptInterval").Value);
            Assert.Equal(10, Setting<int>("LastScriptIntervalPitch").Value);
            Assert.Equal(1, Setting<int>("LastStopBehavior").Value);

            _listener.Host.SendMessage(_listener, SETTINGSTATUS);
            _listener.Host.SendMessage(_listener, SETFADEOUT);
            // After the status request, the test expects two STOPBEHAVIOR replies in all, both
            // carrying 1, and one SETFADEOUT reply.
            WaitFor(() => _listener.All(STOPBEHAVIOR).Length == 2 && _listener.All(SETFADEOUT).Length == 1);
            Assert.All(_listener.All(STOPBEHAVIOR), d => Assert.Equal(1, BitConverter.ToInt32(d, 0)));
            Assert.True(BitConverter.ToBoolean(_listener.All(SETFADEOUT)[0], 0));

            // Close writes the settings to the ".setting" file beside the plugin assembly, which
            // is read back here.
            _plugin.Close();
            var saved = XDocument.Load(Path.ChangeExtension(typeof(BroadcastPlugin).Assembly.Location, ".setting"));
            Assert.Equal("3", saved.Descendants("setting").Single(e => (string)e.Attribute("name") == "LastRepeat").Value);

            // CodeBase gives the assembly's original location, where a new domain with shadow
            // copying off loads Settings from.
            var path = Path.ChangeExtension(new Uri(typeof(BroadcastPlugin).Assembly.CodeBase).LocalPath, ".setting");
            var file = new TimeStampSetting(path, true);
            // "20" and "020" both parse to the int key 20, so the test checks that a duplicate key
            // does not stop the dictionary from loading.
            file.SetValue("Intervals", new Dictionary<string, string> { { "20", "20秒" }, { "020", "20秒" } }); // one key written twice
            file.Save();
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false"; // Settings loads once per domain, from beside the assembly
            var domain = AppDomain.CreateDomain("settings", null, setup);
            // The callback runs in the new domain, where Settings loads fresh from the file just
            // saved. Its result comes back through domain data.
            domain.DoCallBack(ReadIntervals);
            Assert.Equal("20秒", domain.GetData("20"));
            AppDomain.Unload(domain);
            File.Delete(path);
        }

        private static void ReadIntervals()
        {
            // Static so the delegate can be run in the other domain. It stores the int-keyed
            // dictionary's entry for 20 under the data name "20".
            AppDomain.CurrentDomain.SetData("20", Setting<Dictionary<int, string>>("Intervals").Value[20]);
        }

        [Fact]
        public void Script_text_is_logged_per_day_and_one_shot_and_old_logs_are_cleaned()
        {
            // These switch script-text logging on, writing a per-day CSV and one log file per play
            // under the scrtext folder.
            Setting<Dictionary<string, string>>("ScriptText").Value = new Dictionary<string, string>
            {
                { "FOLDER", Path.Combine(_dir, "scrtext") }, { "CSV_PERDAY", "ON" }, { "LOG_ONESHOT", "ON" },
            };
            End(Play(1, 0), 1, ScriptPlayResult.OK);

            Func<string, string[]> files = pattern => Directory.GetFiles(_dir, pattern, SearchOption.AllDirectories);
            var csv = "scrlog" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
            // The CSV is named with today's date. The wait is for the end-of-play row, which is
            // written after the start row.
            WaitFor(() => files(csv).Length == 1 && File.ReadAllText(files(csv)[0]).Contains("放送終了"));
            var lines = File.ReadAllLines(files(csv)[0]);
            Assert.Equal(DateTime.Now.ToString("yyyy/MM/dd") + ",動作,日,英,中,韓,", lines[0]);
            // Only the ja text appears in the start row, quoted, and the remaining language
            // columns are empty.
            Assert.EndsWith(",放送開始,\"こんにちは\",,,,", lines[1]);
            Assert.EndsWith(",放送終了,", lines[2]);
            var logs = files("scrlog*.log");
            Assert.Contains(logs, log => File.ReadAllText(log).Contains("動作:放送開始\r\n日 : こんにちは\r\n"));
            // en was not among the play's languages, so its text never reaches the logs.
            Assert.DoesNotContain(logs, log => File.ReadAllText(log).Contains("Hello"));

            var oldCsv = Path.Combine(Path.GetDirectoryName(files(csv)[0]), "scrlog20000101.csv");
            // Both pre-made files are named as older than the kept period: the CSV by date, and
            // the log by a timestamp two days back with a "000" millisecond part.
            var oldLog = Path.Combine(Path.GetDirectoryName(logs[0]), "scrlog" + DateTime.Now.AddDays(-2).ToString("yyyyMMddHHmmss") + "000.log");
            File.WriteAllText(oldCsv, "");
            File.WriteAllText(oldLog, "");
            // When the clock reads minute 0, the tick is moved one minute later, so it never falls
            // on the top of the hour.
            var tick = DateTime.Now.Minute == 0 ? DateTime.Now.AddMinutes(1) : DateTime.Now;
            _plugin.ClockTick(this, new TickEventArgs(tick, true));
            // Cleanup runs in the background after the tick, so the test polls until both old
            // files are gone while today's CSV stays.
            WaitFor(() => !File.Exists(oldCsv) && !File.Exists(oldLog));
            Assert.Single(files(csv));
        }
    }
}
