/*
 * Tests two play-source plug-ins over a real TCP remoting link on loopback. A static constructor
 * points the program data root at a fresh temp folder, so the history files and Buttons.xml the
 * tests write land there. Ask hosts a plug-in and a client Peer, sends each question over one
 * connection and collects one text reply per question from Peer's blocking queue. The history test
 * calls the private session-end handler by reflection, then checks the written file and the
 * date-filtered replies. The buttons test checks the keys published on "script_title" and the JSON
 * group reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using Plugin.PlaySource.History.Default;
using Xunit;
using Folder = IXTERIX.Common.Constz.Folder;

namespace Plugins.Small.Tests
{
    /// <summary>The touch side's end of the remoting link: keeps the texts that reach it.</summary>
    class Peer : IRemotingClient, ISubscriber<string[]>
    {
        /// <summary>
        /// Ask sets this to the plug-in's own id before registering the peer with the client host.
        /// </summary>
        public int RemotingId { get; set; }
        /// <summary>
        /// Filled by OnReceivedText as texts arrive, and drained by Next on the test thread, which
        /// blocks until a reply is queued.
        /// </summary>
        public readonly BlockingCollection<string[]> Texts = new BlockingCollection<string[]>();
        public string[] Keys;
        /// <summary>
        /// Waits up to 5000 ms for one queued reply and fails the test with "no reply" if none
        /// comes.
        /// </summary>
        public string[] Next() { string[] t; Assert.True(Texts.TryTake(out t, 5000), "no reply"); return t; }
        /// <summary>
        /// Keeps only the last published value and ignores the key; the buttons test joins this
        /// peer to "script_title" to read the published keys.
        /// </summary>
        public void Receive(string key, string[] value) { Keys = value; }
        public void OnReceivedText(ReceivedTextEventArgs e) { Texts.Add(e.Texts); }
        public void OnReceivedMessage(ReceivedMessageEventArgs e) { }
        public void OnReceivedBinary(ReceivedBinaryEventArgs e) { }
        public void OnReceivedFile(ReceivedFileEventArgs e) { }
        public void OnReceivedZip(ReceivedZipEventArgs e) { }
        public void OnReceivedError(ReceivedErrorEventArgs e) { }
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }
        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }
        public void Release(IRemotingClientHost remotingHost) { }
        public void OnConnected(EventArgs e) { }
        public void OnDisconnected(EventArgs e) { }
    }

    public class PlaySourceTests
    {
        /// <summary>
        /// The GUID in "N" format gives each run its own folder. The static constructor applies it
        /// before any test touches Folder.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "plsrc-" + Guid.NewGuid().ToString("N"));
        static PlaySourceTests() { Folder.OverrideProgramDataRoot(Root); }

        /// <summary>Server host with the plug-in registered (as LoadPlugins) and a connected client of its id;
        /// the questions go over one link, as the touch side keeps it (links opened right after others close
        /// can miss their reply under Mono).</summary>
        static List<string[]> Ask(IRemotingServer plugin, params Func<RemotingClientHost, Peer, bool>[] questions)
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped again so
            // the server host can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var peer = new Peer { RemotingId = plugin.RemotingId };
            using (var host = new RemotingServerHost())
            using (var client = new RemotingClientHost())
            {
                host.RegisterServer(plugin);
                plugin.Release(host);
                host.Listen("127.0.0.1", port);
                client.RegisterClient(peer);
                client.Connect("127.0.0.1", port);
                var replies = new List<string[]>();
                foreach (var send in questions)
                {
                    // Each send must report success, and replies are taken in order, so reply i
                    // answers question i.
                    Assert.True(send(client, peer));
                    replies.Add(peer.Next());
                }
                return replies;
            }
        }

        static ScriptPlayInfo Played(string key, int line, bool started)
        {
            // Builds a script from a bare XML element carrying only the key and a title, played at
            // Emergency priority in ja and en.
            var spi = new ScriptPlayInfo(new Script(XElement.Parse("<script key='" + key + "' title='t'/>")), PlayPriority.Emergency, Guid.NewGuid(), new List<string> { "ja", "en" })
            {
                LineIndex = line, Repeat = 2, Interval = 30, Business = new Business { Key = "b" }, UserData = new Dictionary<string, object> { { "Group", "g1" } }
            };
            // When started is false, the result has no Start time.
            spi.AddHistory(new PlayResult(ScriptPlayResult.OK) { Start = started ? DateTime.Now : (DateTime?)null, Languages = new[] { "ja", "en" } });
            return spi;
        }

        static Func<RemotingClientHost, Peer, bool> Since(DateTime since)
        {
            // The request text is the since date in the Iso8601.DateTime format, sent under
            // RequestHistory.
            return (c, p) => c.SendText(p, (int)MessageCode.RequestHistory, since.ToString(IXTERIX.Common.Constz.Iso8601.DateTime));
        }

        static List<HistoryInfo> Histories(string[] reply)
        {
            // The JSON list of records is in the second text of the reply.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistoryInfo>>(reply[1]);
        }

        [Fact]
        public void History_is_written_per_finished_play_and_served_since_a_date()
        {
            var plugin = new Plugin.PlaySource.History.Default.Broadcast.BroadcastPlugin();
            Assert.IsAssignableFrom<IRemotingServer>(plugin);
            // Initialize makes Folder.History and hands Host_ScriptPlaySessionEnd to the host's ScriptPlaySessionEnd;
            // no host loads under Mono (its UI members name WPF types), so the test makes the folder and raises the handler
            var dir = Directory.CreateDirectory(Path.Combine(Root, "History")).FullName;
            // A record dated 2020-01-01 with key "old" is seeded so the since filters have
            // something older to include or drop.
            File.WriteAllText(Path.Combine(dir, "20200101-000000.0000000@0.json"),
                Newtonsoft.Json.JsonConvert.SerializeObject(new HistoryInfo { Date = new DateTime(2020, 1, 1), ScriptKey = "old", History = new List<PlayResult>() }));

            // Of the two plays, only s1 has a start time. The lines below expect exactly one new
            // file, holding s1.
            plugin.GetType().GetMethod("Host_ScriptPlaySessionEnd", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(plugin, new object[] { null, new ScriptPlayEventArgs(new[] { Played("s1", 1, true), Played("s2", 0, false) }) });

            // Single fails if the handler wrote no new file or more than one.
            var name = Directory.GetFiles(dir).Select(Path.GetFileName).Single(f => f != "20200101-000000.0000000@0.json");
            Assert.Matches(@"^\d{8}-\d{6}\.\d{7}@1\.json$", name);
            var rec = Newtonsoft.Json.JsonConvert.DeserializeObject<HistoryInfo>(File.ReadAllText(Path.Combine(dir, name)));
            Assert.Equal(new object[] { "s1", 2, 30, "b", "g1", "en" }, new object[] { rec.ScriptKey, rec.Repeat, rec.Interval, rec.Business.Key, (string)rec.UserData["Group"], rec.History[0].Languages[1] });
            // The first 23 characters of the name are the record date as yyyyMMdd-HHmmss.fffffff
            // (8+1+6+1+7).
            Assert.Equal(name.Substring(0, 23), rec.Date.ToString("yyyyMMdd-HHmmss.fffffff"));

            // Since 2019-12-31 returns both records, 2020-01-02 drops "old", and rec.Date returns
            // none because the since date itself is excluded.
            var replies = Ask(plugin, Since(new DateTime(2019, 12, 31)), Since(new DateTime(2020, 1, 2)), Since(rec.Date));
            Assert.Equal(new[] { "old", "s1" }, Histories(replies[0]).Select(h => h.ScriptKey).OrderBy(k => k));
            Assert.Equal(new[] { "s1" }, Histories(replies[1]).Select(h => h.ScriptKey));
            // The first reply text carries the date of the newest record served.
            Assert.Equal(rec.Date.ToString(IXTERIX.Common.Constz.Iso8601.DateTime), replies[1][0]);
            // the client sends the until back: nothing newer
            Assert.Empty(Histories(replies[2]));
        }

        [Fact]
        public void Buttons_publish_the_group_keys_and_answer_with_the_groups_as_json()
        {
            // The untitled group holding 'x' is absent from both the published keys and the reply.
            // The titles are non-ASCII, so the JSON check covers them too.
            File.WriteAllText(Path.Combine(Root, "Buttons.xml"),
                "<aim><group title='出発'><script key='dep1'/><script key='dep2'/></group><group><script key='x'/></group><group title='到着'><script key='arr1'/></group></aim>");
            var converter = new Peer();
            // Joining before Initialize is needed to catch the keys that Initialize publishes on
            // "script_title".
            PubSubCenter.Join("script_title", converter);
            var plugin = new Plugin.PlaySource.Buttons.BroadcastPlugin();
            plugin.Initialize();
            Assert.Equal(new[] { "dep1", "dep2", "arr1" }, converter.Keys);

            // A message with code 1 asks for the groups, and the reply's first text is their JSON.
            var json = Ask(plugin, (c, p) => c.SendMessage(p, 1))[0][0];
            var groups = Plugin.PlaySource.Buttons.ScriptButtonGroupCollection.FromJson(json);
            Assert.Equal(new[] { "出発:dep1,dep2", "到着:arr1" }, groups.Select(g => g.Title + ":" + string.Join(",", g.Keys)));
        }
    }
}
