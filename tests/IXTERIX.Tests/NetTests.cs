/*
 * Integration tests for TCP and UDP remoting over the loopback address. A server host and a client
 * host connect on a free port, register Node endpoints by remoting id, and each test checks what
 * reaches which endpoint. Node pushes every callback into a blocking queue, so the test thread
 * waits for each arrival in order with a timeout through Next. The tests cover routing of each
 * message kind both ways, negotiated compression and encryption, reconnecting after the server
 * goes away, and the raw UDP client.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using Xunit;

namespace IXTERIX.Tests
{
    /// <summary>An IRemoting endpoint that queues what reaches it.</summary>
    class Node : IRemotingServer, IRemotingClient
    {
        /// <summary>
        /// Hosts deliver a message only to endpoints whose id equals the message's target. The
        /// server and client nodes share id 7 so that replies route back to the client.
        /// </summary>
        public int RemotingId { get; set; }
        public readonly BlockingCollection<object> Got = new BlockingCollection<object>();
        public IPEndPoint Peer;
        /// <summary>
        /// Waits up to 5 seconds for the next item and asserts its type. Items come out in arrival
        /// order, so callers must take them in the order they were sent.
        /// </summary>
        public T Next<T>() { object o; Assert.True(Got.TryTake(out o, 5000), "nothing arrived"); return Assert.IsType<T>(o); }
        public void OnReceivedMessage(ReceivedMessageEventArgs e) { Got.Add(e); }
        public void OnReceivedBinary(ReceivedBinaryEventArgs e) { Got.Add(e); }
        public void OnReceivedText(ReceivedTextEventArgs e) { Got.Add(e); }
        public void OnReceivedFile(ReceivedFileEventArgs e) { Got.Add(e); }
        // the ZipFile is disposed after the call: keep the entry names
        public void OnReceivedZip(ReceivedZipEventArgs e) { Got.Add(e.FileInfo + ":" + string.Join(",", e.Zip.EntryFileNames.OrderBy(n => n, System.StringComparer.Ordinal))); }
        public void OnReceivedError(ReceivedErrorEventArgs e) { Got.Add(e); }
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { Got.Add(e); }
        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { Got.Add(e); }
        public void Release(IRemotingServerHost remotingHost) { }
        public void Release(IRemotingClientHost remotingHost) { }
        /// <summary>
        /// Records the connected client's remote endpoint, which a test later uses as the UDP
        /// target.
        /// </summary>
        public void OnClientAccept(ServerEventArgs e) { Peer = e.Client.RemoteEndPoint; }
        public void OnClientDisconnected(ServerEventArgs e) { }
        public void OnConnected(System.EventArgs e) { }
        /// <summary>
        /// Disconnects are queued as the string "down", so tests can wait for them like any other
        /// arrival.
        /// </summary>
        public void OnDisconnected(System.EventArgs e) { Got.Add("down"); }
    }

    public class NetTests
    {
        internal static int FreePort()
        {
            // Port 0 lets the operating system choose a free port, which is read and released for
            // the test to listen on.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Folder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixnet-" + System.Guid.NewGuid().ToString("N"));
            // The tree holds a 2000-byte file, a file in a subfolder and a non-ASCII file name, to
            // check zip entry names, including the folder entry.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), new string('a', 2000));
            File.WriteAllText(Path.Combine(dir, "sub", "b.xml"), "<b/>"); File.WriteAllText(Path.Combine(dir, "日本.txt"), "j");
            return dir;
        }

        [Fact]
        public void Remoting_hosts_route_each_kind_both_ways_to_the_target_id()
        {
            int port = FreePort();
            string dir = Folder(), file = Path.Combine(dir, "a.txt");
            var srv = new Node { RemotingId = 7 }; var other = new Node { RemotingId = 8 }; var cli = new Node { RemotingId = 7 };
            using (var host = new RemotingServerHost())
            using (var client = new RemotingClientHost())
            {
                // other (id 8) is registered first and must receive nothing, so the check shows
                // routing goes by id and not by registration order.
                host.RegisterServer(other);
                host.RegisterServer(srv);
                host.Listen("127.0.0.1", port);
                client.RegisterClient(cli);
                client.Connect("127.0.0.1", port);

                Assert.True(client.SendText(cli, 1, new[] { "a", "b" }));
                var t = srv.Next<ReceivedTextEventArgs>();
                Assert.Equal(new[] { "a", "b" }, t.Texts);
                Assert.Equal(7, t.Target);
                Assert.Equal(1, t.Message);
                client.SendBinary(cli, 2, new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, srv.Next<ReceivedBinaryEventArgs>().Data);
                client.SendFile(cli, 3, "info", file);
                var f = srv.Next<ReceivedFileEventArgs>();
                Assert.Equal("info", f.FileInfo);
                Assert.Equal(File.ReadAllBytes(file), f.FileData);
                client.SendZip(cli, 4, "z", dir);
                // Names are sorted ordinally. "sub/" is the folder's own entry, and paths inside
                // the zip use '/'.
                Assert.Equal("z:a.txt,sub/,sub/b.xml,日本.txt", srv.Next<string>());
                client.SendMessage(cli, 5);
                Assert.Equal(5, srv.Next<ReceivedMessageEventArgs>().Message);
                client.UdpSendMessage(cli, 6);
                Assert.Equal(6, srv.Next<UdpReceivedMessageEventArgs>().Message);

                host.SendTextToAll(srv, 11, "x");
                Assert.Equal(new[] { "x" }, cli.Next<ReceivedTextEventArgs>().Texts);
                host.SendBinaryToAll(srv, 12, new byte[] { 9 });
                Assert.Equal(new byte[] { 9 }, cli.Next<ReceivedBinaryEventArgs>().Data);
                host.SendFileToAll(srv, 13, "i2", new byte[] { 4, 5 }, false);
                Assert.Equal(new byte[] { 4, 5 }, cli.Next<ReceivedFileEventArgs>().FileData);
                // the file list form the plug-in loader uses: files outside root are left out
                host.SendZipToAll(srv, 14, "z2", dir, new List<string> { Path.Combine(dir, "日本.txt"), Path.Combine(dir, "sub", "b.xml"), dir + "x/c.txt" });
                Assert.Equal("z2:sub/b.xml,日本.txt", cli.Next<string>());
                host.SendMessageToAll(srv, 15);
                Assert.Equal(15, cli.Next<ReceivedMessageEventArgs>().Message);
                // The UDP reply goes to the endpoint recorded on accept, which is the client's end
                // of the TCP connection.
                host.UdpSendBinary(srv, srv.Peer, 16, new byte[] { 7 });
                Assert.Equal(new byte[] { 7 }, cli.Next<UdpReceivedBinaryEventArgs>().Data);
                // The node with id 8 got nothing in either direction.
                Assert.Empty(other.Got);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Remoting_negotiates_compression_and_encryption()
        {
            int port = FreePort();
            // 4000 identical characters make a body large enough, and repetitive enough, to be
            // sent compressed.
            string big = new string('z', 4000);
            var srv = new Node { RemotingId = 1 }; var cli = new Node { RemotingId = 1 };
            using (var host = new RemotingServerHost { SupportCompression = true, SupportEncryption = true })
            using (var client = new RemotingClientHost())
            {
                client.SupportCompression = client.SupportEncryption = true;
                host.RegisterServer(srv);
                host.Listen("127.0.0.1", port);
                client.RegisterClient(cli);
                client.Connect("127.0.0.1", port);
                // the accept and the handshake run after connecting: resend until each way is compressed and encrypted
                ReceivedTextEventArgs Resend(Node to, System.Action send)
                {
                    ReceivedTextEventArgs r = null;
                    object x;
                    var until = System.DateTime.Now.AddSeconds(20); // the key exchange is slow under load
                    // Flags 3 is the value the test waits for to mean both compressed and
                    // encrypted. Each round sends once and takes at most one item, and a non-text
                    // item leaves r null.
                    while (System.DateTime.Now < until && (r == null || r.Flags != 3))
                    {
                        Thread.Sleep(20);
                        send();
                        if (to.Got.TryTake(out x, 100)) r = x as ReceivedTextEventArgs;
                    }
                    return r;
                }
                // Server to client first, then client to server, because each direction negotiates
                // on its own.
                var t = Resend(cli, () => host.SendTextToAll(srv, 1, big));
                Assert.Equal(3, t.Flags);
                Assert.Equal(big, t.Texts[0]);
                t = Resend(srv, () => client.SendText(cli, 2, big));
                Assert.Equal(3, t.Flags);
                Assert.Equal(big, t.Texts[0]);
                // compress=true is honoured by the server broadcast
                host.SendBinaryToAll(srv, 3, Encoding.ASCII.GetBytes(big), true);
                ReceivedBinaryEventArgs b = null;
                object o;
                while (b == null) { Assert.True(cli.Got.TryTake(out o, 5000), "nothing arrived"); b = o as ReceivedBinaryEventArgs; } // late resends come first
                Assert.Equal(3, b.Flags);
                Assert.Equal(big, Encoding.ASCII.GetString(b.Data));
            }
        }

        [Fact]
        public void Client_send_fails_after_the_server_goes_and_succeeds_once_it_returns()
        {
            int port = FreePort();
            var srv = new Node { RemotingId = 2 }; var cli = new Node { RemotingId = 2 };
            using (var client = new RemotingClientHost())
            {
                client.RegisterClient(cli);
                using (var host = new RemotingServerHost())
                {
                    host.RegisterServer(srv);
                    host.Listen("127.0.0.1", port);
                    client.Connect("127.0.0.1", port);
                    // Waits until the server has recorded the client before shutting the server
                    // down.
                    Assert.True(SpinWait.SpinUntil(() => srv.Peer != null, 5000));
                    Thread.Sleep(100); // let the accept callback finish before the listener closes
                }
                // Disposing the server host is expected to reach the client as a disconnect.
                Assert.Equal("down", cli.Next<string>());
                Assert.False(client.SendMessage(cli, 1)); // reconnect is tried and fails
                using (var host = new RemotingServerHost())
                {
                    host.RegisterServer(srv);
                    host.Listen("127.0.0.1", port);
                    Assert.False(client.SendMessage(cli, 2)); // this call reconnects
                    Assert.True(client.SendMessage(cli, 3));
                    Assert.Equal(3, srv.Next<ReceivedMessageEventArgs>().Message);
                    host.UdpSendBinary(srv, srv.Peer, 4, new byte[] { 7 }); // UDP follows the new TCP port
                    object o;
                    while (cli.Got.TryTake(out o, 5000) && o is string) { } // "down" from the failed reconnect comes first
                    Assert.Equal(new byte[] { 7 }, Assert.IsType<UdpReceivedBinaryEventArgs>(o).Data);
                }
            }
        }

        [Fact]
        public void Udp_message_and_binary_arrive_as_event_args()
        {
            // The port number comes from a TCP probe and is then bound for UDP.
            var ep = new IPEndPoint(IPAddress.Loopback, FreePort());
            var got = new BlockingCollection<object>();
            using (var rx = new Net.Udp.UdpClient(ep))
            using (var tx = new Net.Udp.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                rx.ReceivedMessage += (s, e) => got.Add(e);
                rx.ReceivedBinary += (s, e) => got.Add(e);
                // An empty datagram is sent first. Taking the message as the first arrival shows
                // that the empty datagram raised no event.
                using (var raw = new System.Net.Sockets.UdpClient()) raw.Send(new byte[0], 0, ep); // an empty datagram
                // Target 3 and message 42 are expected back unchanged in the event args. The
                // binary carries message 43.
                tx.SendMessage(ep, 3, 42);
                tx.SendBinary(ep, 3, 43, new byte[] { 1, 2 });
                object o;
                Assert.True(got.TryTake(out o, 5000));
                var m = Assert.IsType<UdpReceivedMessageEventArgs>(o);
                Assert.Equal(3, m.Target);
                Assert.Equal(42, m.Message);
                Assert.True(got.TryTake(out o, 5000));
                Assert.Equal(new byte[] { 1, 2 }, Assert.IsType<UdpReceivedBinaryEventArgs>(o).Data);
            }
        }
    }
}
