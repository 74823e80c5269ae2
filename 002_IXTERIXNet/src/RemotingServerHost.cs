/*
 * Runs a TCP listener and one UDP socket bound to the same local endpoint, and routes each
 * received TCP or UDP event to the registered IRemotingServer whose RemotingId equals the event's
 * Target. Listen must be called before any UDP send, because _udp is created there. Each accepted
 * client gets the host's compression and encryption flags and a RequestSupport call before
 * registered servers learn of it through OnClientAccept. The ToAll methods pass straight to the
 * TcpServer broadcast calls, while UDP sends need an explicit endpoint because one socket serves
 * every client. Dispose detaches all handlers and closes both sockets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IXTERIX.Net.Tcp;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Net
{
    public class RemotingServerHost : IDisposable, IRemotingServerHost
    {
        #region プロパティ
        /// <summary>
        /// サーバー
        /// </summary>
        public List<IRemotingServer> Servers
        { get { return this._servers; } }

        /// <summary>
        /// Returns the TcpServer's own AcceptedClients reference, not a snapshot.
        /// </summary>
        public SynchronizedCollection<TcpClient> TcpClients
        { get { return this._tcp.AcceptedClients; } }

        /// <summary>
        /// 圧縮をサポートするかどうか
        /// </summary>
        public bool SupportCompression
        {
            // Held here rather than on a socket: the value is applied to each client as it is
            // accepted, so a change affects only connections accepted afterwards.
            get { return this._supportCompression; }
            set { this._supportCompression = value; }
        }

        /// <summary>
        /// 暗号化をサポートするかどうか
        /// </summary>
        public bool SupportEncryption
        {
            get { return this._supportEncryption; }
            set { this._supportEncryption = value; }
        }
        #endregion

        #region フィールド
        /// <summary>
        /// サーバー
        /// </summary>
        private List<IRemotingServer> _servers = new List<IRemotingServer>();

        private bool _supportCompression;

        private bool _supportEncryption;

        /// <summary>
        /// TCPサーバー
        /// </summary>
        private TcpServer _tcp;

        /// <summary>
        /// UDPクライアント
        /// </summary>
        private UdpClient _udp;

        private bool disposedValue;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// TCP handlers are attached before Listen can be called, while UDP handlers are attached
        /// in Listen once _udp exists.
        /// </summary>
        public RemotingServerHost()
        {
            this._tcp = new TcpServer();
            this._tcp.ClientAccepted += Tcp_ClientAccepted;
            this._tcp.ClientDisconnected += Tcp_ClientDisconnected;

            this._tcp.ReceivedBinary += this.Tcp_ReceivedBinary;
            this._tcp.ReceivedError += this.Tcp_ReceivedError;
            this._tcp.ReceivedFile += this.Tcp_ReceivedFile;
            this._tcp.ReceivedMessage += this.Tcp_ReceivedMessage;
            this._tcp.ReceivedText += this.Tcp_ReceivedText;
            this._tcp.ReceivedZip += this.Tcp_ReceivedZip;
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        /// サーバーを登録する
        /// </summary>
        /// <param name="server"></param>
        public void RegisterServer(IRemotingServer server)
        {
            // Duplicates are ignored; Release gets this host only for a newly added server, before
            // it joins the routing list.
            if (!this._servers.Contains(server))
            {
                server.Release(this);
                this._servers.Add(server);
            }
        }

        /// <summary>
        /// サーバーの登録を解除する
        /// </summary>
        /// <param name="server"></param>
        public void UnRegisterServer(IRemotingServer server)
        {
            // After removal, events targeted at this server's RemotingId match nothing in
            // TryGetServer and are dropped.
            if (this._servers.Contains(server))
            {
                this._servers.Remove(server);
            }
        }

        /// <summary>
        /// クライアントの接続を待ち受ける
        /// </summary>
        /// <param name="host">クライアントからの待ち受けを行うIPアドレスを示す文字列</param>
        /// <param name="port">クライアントからの待ち受けに使用するポート番号</param>
        public void Listen(string host, int port)
        {
            this._tcp.Listen(host, port);

            // The UDP socket takes the TCP listener's LocalEndPoint, so clients can send datagrams
            // to the same address and port they connected to over TCP, which is where
            // RemotingClientHost sends them.
            this._udp = new UdpClient(this._tcp.LocalEndPoint);
            this._udp.ReceivedMessage += this.Udp_ReceivedMessage;
            this._udp.ReceivedBinary += this.Udp_ReceivedBinary;
        }

        #endregion

        #region Tcpイベントハンドラー

        private void Tcp_ClientAccepted(object sender, ServerEventArgs e)
        {
            // Flags are set before RequestSupport so the request reflects them, and servers are
            // notified only afterwards, when the client is already configured.
            e.Client.SupportCompression = this._supportCompression;
            e.Client.SupportEncryption = this._supportEncryption;

            e.Client.RequestSupport();

            foreach (var item in this._servers)
            {
                item.OnClientAccept(e);
            }
        }

        private void Tcp_ClientDisconnected(object sender, ServerEventArgs e)
        {
            foreach (var item in this._servers)
            {
                item.OnClientDisconnected(e);
            }
        }

        /// <summary>
        /// First-match linear search by RemotingId through a ref parameter; server is set to null
        /// on a miss.
        /// </summary>
        private bool TryGetServer(int id, ref IRemotingServer server)
        {
            foreach (var item in this._servers)
            {
                if (item.RemotingId == id)
                {
                    server = item;
                    return true;
                }
            }

            server = null;
            return false;
        }

        /// <summary>
        /// Targeted routing: an event whose Target matches no registered server is dropped.
        /// </summary>
        private void Tcp_ReceivedBinary(object sender, ReceivedBinaryEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedBinary(e);
            }
        }

        private void Tcp_ReceivedError(object sender, ReceivedErrorEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedError(e);
            }

            // Errors also go to a server registered with RemotingId 0, in addition to the targeted
            // one.
            if (this.TryGetServer(0, ref server))
            {
                server.OnReceivedError(e);
            }
        }

        private void Tcp_ReceivedFile(object sender, ReceivedFileEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedFile(e);
            }
        }

        private void Tcp_ReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedMessage(e);
            }
        }

        private void Tcp_ReceivedText(object sender, ReceivedTextEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedText(e);
            }
        }

        private void Tcp_ReceivedZip(object sender, ReceivedZipEventArgs e)
        {
            IRemotingServer server = null;
            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnReceivedZip(e);
            }
        }

        #endregion

        #region Send～メソッド

        /// <summary>
        /// 接続したクライアントにすべてにメッセージを送信する
        /// </summary>
        /// <param name="message"></param>
        public void SendMessageToAll(IRemoting sender, int message)
        {
            // Unlike the Send methods of RemotingClientHost, these broadcasts return nothing and
            // do not catch exceptions from TcpServer.
            this._tcp.SendMessageToAll(sender.RemotingId, message);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する（圧縮の有無を指定できる
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="compress"></param>
        public void SendBinaryToAll(IRemoting sender, int message, byte[] data, bool compress)
        {
            this._tcp.SendBinaryToAll(sender.RemotingId, message, data, compress);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する（常に圧縮する）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public void SendBinaryToAll(IRemoting sender, int message, byte[] data)
        {
            this._tcp.SendBinaryToAll(sender.RemotingId, message, data);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorPrefix"></param>
        /// <param name="ex"></param>
        public void SendErrorToAll(IRemoting sender, int message, string errorPrefix, Exceptions.BaseException ex)
        {
            this._tcp.SendErrorToAll(sender.RemotingId, message, errorPrefix, ex);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="file"></param>
        public void SendFileToAll(IRemoting sender, int message, string fileInfo, string file)
        {
            this._tcp.SendFileToAll(sender.RemotingId, message, fileInfo, file);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="canCompress"></param>
        public void SendFileToAll(IRemoting sender, int message, string fileInfo, byte[] data, bool canCompress)
        {
            this._tcp.SendFileToAll(sender.RemotingId, message, fileInfo, data, canCompress);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="text"></param>
        public void SendTextToAll(IRemoting sender, int message, string text)
        {
            this._tcp.SendTextToAll(sender.RemotingId, message, text);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="texts"></param>
        public void SendTextToAll(IRemoting sender, int message, string[] texts)
        {
            this._tcp.SendTextToAll(sender.RemotingId, message, texts);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="folder"></param>
        public void SendZipToAll(IRemoting sender, int message, string fileInfo, string folder)
        {
            this._tcp.SendZipToAll(sender.RemotingId, message, fileInfo, folder);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="folder"></param>
        /// <param name="compressionLevel">圧縮率</param>
        public void SendZipToAll(IRemoting sender, int message, string fileInfo, string folder, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            this._tcp.SendZipToAll(sender.RemotingId, message, fileInfo, folder, compressionLevel);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root"></param>
        /// <param name="fileList"></param>
        public void SendZipToAll(IRemoting sender, int message, string fileInfo, string root, List<string> fileList)
        {
            this._tcp.SendZipToAll(sender.RemotingId, message, fileInfo, root, fileList);
        }

        /// <summary>
        /// 接続したクライアントすべてに送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root"></param>
        /// <param name="fileList"></param>
        /// <param name="compressionLevel">圧縮率</param>
        public void SendZipToAll(IRemoting sender, int message, string fileInfo, string root, List<string> fileList, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            this._tcp.SendZipToAll(sender.RemotingId, message, fileInfo, root, fileList, compressionLevel);
        }

        #endregion

        #region UDP関連

        /// <summary>
        /// サーバーからクライアントへUDPで送信する（送信側が大幅に早くなる代わりに受信パケットはロストする可能性がある）
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="remoteEndPoint">送信元（内部でターゲットを判別できない為送信元の指定が必要）</param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public void UdpSendBinary(IRemoting sender, IPEndPoint remoteEndPoint, int message, byte[] data)
        {
            // Needs Listen to have created _udp. Each client's UDP socket is bound to its own TCP
            // local endpoint, so the RemoteEndPoint of that client's entry in TcpClients addresses
            // it here.
            this._udp.SendBinary(remoteEndPoint, sender.RemotingId, message, data);
        }

        /// <summary>
        /// サーバーからクライアントへUDPで送信する（送信側が大幅に早くなる代わりに受信パケットはロストする可能性がある）
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="remoteEndPoint">送信元（内部でターゲットを判別できない為送信元の指定が必要）</param>
        /// <param name="message"></param>
        public void UdpSendMessage(IRemoting sender, IPEndPoint remoteEndPoint, int message)
        {
            this._udp.SendMessage(remoteEndPoint, sender.RemotingId, message);
        }

        #region UDPイベントハンドラー

        /// <summary>
        /// UDP events route by Target like the TCP ones, without the id-0 error fallback.
        /// </summary>
        private void Udp_ReceivedMessage(object sender, UdpReceivedMessageEventArgs e)
        {
            IRemotingServer server = null;

            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnUdpReceivedMessage(e);
            }
        }

        private void Udp_ReceivedBinary(object sender, UdpReceivedBinaryEventArgs e)
        {
            IRemotingServer server = null;

            if (this.TryGetServer(e.Target, ref server))
            {
                server.OnUdpReceivedBinary(e);
            }
        }

        #endregion

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Handlers come off each socket before it is closed, so events raised while closing do not
        /// reach registered servers; _udp is null-checked because it stays null until Listen runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this._tcp != null)
                    {
                        this._tcp.ClientAccepted -= Tcp_ClientAccepted;
                        this._tcp.ClientDisconnected -= Tcp_ClientDisconnected;
                        this._tcp.ReceivedBinary -= this.Tcp_ReceivedBinary;
                        this._tcp.ReceivedError -= this.Tcp_ReceivedError;
                        this._tcp.ReceivedFile -= this.Tcp_ReceivedFile;
                        this._tcp.ReceivedMessage -= this.Tcp_ReceivedMessage;
                        this._tcp.ReceivedText -= this.Tcp_ReceivedText;
                        this._tcp.ReceivedZip -= this.Tcp_ReceivedZip;
                        try
                        {
                            this._tcp.Close();
                        }
                        catch { }
                    }

                    if (this._udp != null)
                    {
                        this._udp.ReceivedMessage -= this.Udp_ReceivedMessage;
                        this._udp.ReceivedBinary -= this.Udp_ReceivedBinary;

                        // UDP is closed only if it is not already closed, while the TCP Close is
                        // attempted without that check and its failures are ignored.
                        if (!this._udp.IsClosed)
                        {
                            try
                            {
                                this._udp.Close();
                            }
                            catch { }
                        }
                    }
                }
            }
            // Set even for Dispose(false), which releases nothing.
            disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
