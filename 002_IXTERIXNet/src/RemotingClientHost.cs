/*
 * Connects one TCP client to a server and fans incoming events out to registered IRemotingClient
 * objects. Each event goes to the client whose RemotingId equals the event's Target. Connect opens
 * TCP first and then binds a UdpClient to the TCP local endpoint, so UDP datagrams leave from the
 * same address and port and are sent to the TCP remote endpoint. The TCP Send methods check the
 * connection state and call ReConnect instead of sending when TCP is closed or missing. A
 * 10-second timer, started on each TCP Connected event, pings the host and sets _isReconnecting on
 * failure; a later tick then reconnects if TCP is closed. Network availability changes also
 * reconnect or close TCP, and Dispose detaches every one of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using IXTERIX.Net.Tcp;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp;
using IXTERIX.Net.Udp.Events;

// ネットワーク接続
using System.Net.NetworkInformation;

namespace IXTERIX.Net
{
    public class RemotingClientHost : IDisposable, IRemotingClientHost
    {
        #region プロパティ

        /// <summary>
        /// 圧縮をサポートするかどうか
        /// </summary>
        public bool SupportCompression
        {
            get
            {
                // Reads from the current TcpClient only; ReConnect copies this flag and
                // SupportEncryption onto each replacement instance, so a value set here survives
                // reconnection.
                return this._tcp.SupportCompression;
            }
            set
            {
                this._tcp.SupportCompression = value;
            }
        }

        /// <summary>
        /// 暗号化をサポートするかどうか
        /// </summary>
        public bool SupportEncryption
        {
            get
            {
                return this._tcp.SupportEncryption;
            }
            set
            {
                this._tcp.SupportEncryption = value;
            }
        }

        #endregion

        #region フィールド

        /// <summary>
        /// クライアント
        /// </summary>
        private List<IRemotingClient> _clients = new List<IRemotingClient>();

        /// <summary>
        /// 生きている事の確認用タイマー
        /// </summary>
        private System.Timers.Timer _connectionKeeper = new System.Timers.Timer(10000);

        /// <summary>
        /// TCPクライアント
        /// </summary>
        private TcpClient _tcp;

        /// <summary>
        /// UDPクライアント
        /// </summary>
        private UdpClient _udp;

        /// <summary>
        /// ホスト名
        /// </summary>
        private string _host;

        /// <summary>
        /// ポート番号
        /// </summary>
        private int _port;

        /// <summary>
        /// Set when TCP reports a disconnect or a ping fails, and cleared when a connection is
        /// established; while it is set, the keeper timer stops pinging and instead calls ReConnect
        /// on each tick where TCP is closed.
        /// </summary>
        private bool _isReconnecting = false;

        /// <summary>
        /// Makes Dispose detach handlers and close sockets only on its first call.
        /// </summary>
        private bool disposedValue;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Only TCP exists after construction; _udp stays null until Connect, so the UDP send
        /// methods need Connect to have run first.
        /// </summary>
        public RemotingClientHost()
        {
            this._tcp = new TcpClient();
            this.AddHandlersTcp();

            // The timer is created but not started here; Tcp_Connected starts it, so keep-alive
            // checks begin only after a successful connection.
            this._connectionKeeper = new System.Timers.Timer(10000);
            this._connectionKeeper.Elapsed += ConnectionKeeper_Elapsed;

            // ネットワークの状態が変化したら再接続を試みるように設定
            NetworkChange.NetworkAvailabilityChanged += this.NetworkChange_NetworkAvailabilityChanged;
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// クライアントを登録する
        /// </summary>
        /// <param name="client"></param>
        public void RegisterClient(IRemotingClient client)
        {
            // Duplicates are ignored; Release is called with this host only for a client not yet
            // in the list, and before that client is added.
            if (!this._clients.Contains(client))
            {
                client.Release(this);
                this._clients.Add(client);
            }
        }

        /// <summary>
        /// クライアントの登録を解除する
        /// </summary>
        /// <param name="client"></param>
        public void UnRegisterClient(IRemotingClient client)
        {
            // After removal, events targeted at this client's RemotingId match nothing in
            // TryGetClient and are dropped.
            if (this._clients.Contains(client))
            {
                this._clients.Remove(client);
            }
        }

        /// <summary>
        /// サーバーに接続する
        /// </summary>
        /// <param name="host">接続先のホスト名</param>
        /// <param name="port">接続先の「待ち受け」ポート番号（クライアントは任意のポート番号が使用される）</param>
        public void Connect(string host, int port)
        {
            // TCP must connect before the UDP client is created, because the UDP client is built
            // from _tcp.LocalEndPoint.
            this._tcp.Connect(host, port);

            // Handlers come off any previous UdpClient before _udp is replaced, so a repeated
            // Connect does not leave the old instance routing into this host.
            this.RemoveHandlersUdp();
            this._udp = new UdpClient(this._tcp.LocalEndPoint);
            this.AddHandlersUdp();

            // Host and port are kept for ReConnect and for the keeper's ping; they are stored only
            // after both sockets are set up, so an exception from Connect leaves the previous
            // values in place.
            this._host = host;
            this._port = port;
        }

        #endregion

        #region イベント

        #region 接続状態 - Connected, Disconnected

        /// <summary>
        /// サーバーに接続した時のイベントハンドラー
        /// </summary>
        public event ConnectedEventHandler Connected;

        /// <summary>
        /// サーバーから切断された時のイベントハンドラー
        /// </summary>
        public event DisconnectedEventHandler Disconnected;

        #endregion

        #region デリゲート

        /// <summary>
        /// サーバーに接続した時のイベントハンドラー
        /// </summary>
        public delegate void ConnectedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// サーバーから切断された時のイベントハンドラー
        /// </summary>
        public delegate void DisconnectedEventHandler(object sender, EventArgs e);

        #endregion

        #region TCPイベント登録

        /// <summary>
        /// TCPイベントハンドラーを設定する
        /// </summary>
        private void AddHandlersTcp()
        {
            if (this._tcp == null)
            {
                return;
            }

            // This list must match RemoveHandlersTcp event for event; ReConnect removes handlers
            // from the old TcpClient and adds them to the new one, so an event missing from the
            // removal list would let the old instance keep delivering into this host.
            this._tcp.Connected += this.Tcp_Connected;
            this._tcp.Disconnected += this.Tcp_Disconnected;
            this._tcp.ReceivedBinary += this.Tcp_ReceivedBinary;
            this._tcp.ReceivedError += this.Tcp_ReceivedError;
            this._tcp.ReceivedFile += this.Tcp_ReceivedFile;
            this._tcp.ReceivedMessage += this.Tcp_ReceivedMessage;
            this._tcp.ReceivedText += this.Tcp_ReceivedText;
            this._tcp.ReceivedZip += this.Tcp_ReceivedZip;
        }

        /// <summary>
        /// TCPイベントハンドラーをクリアする
        /// </summary>
        private void RemoveHandlersTcp()
        {
            if (this._tcp == null)
            {
                return;
            }

            this._tcp.Connected -= this.Tcp_Connected;
            this._tcp.Disconnected -= this.Tcp_Disconnected;
            this._tcp.ReceivedBinary -= this.Tcp_ReceivedBinary;
            this._tcp.ReceivedError -= this.Tcp_ReceivedError;
            this._tcp.ReceivedFile -= this.Tcp_ReceivedFile;
            this._tcp.ReceivedMessage -= this.Tcp_ReceivedMessage;
            this._tcp.ReceivedText -= this.Tcp_ReceivedText;
            this._tcp.ReceivedZip -= this.Tcp_ReceivedZip;
        }

        #endregion

        #region Tcpイベントハンドラー

        /// <summary>
        /// Clients and Connected subscribers are notified first; then the keeper timer is started,
        /// or left running, and _isReconnecting is cleared, which switches the next tick back to
        /// ping mode.
        /// </summary>
        private void Tcp_Connected(object sender, EventArgs e)
        {
            foreach (var item in this._clients)
            {
                item.OnConnected(e);
            }

            this.Connected?.Invoke(this, e);

            this._connectionKeeper.Start();

            this._isReconnecting = false;
        }

        /// <summary>
        /// Only marks the connection as lost and does not reconnect here; the keeper timer calls
        /// ReConnect on a later tick, and any Send call does so at once.
        /// </summary>
        private void Tcp_Disconnected(object sender, EventArgs e)
        {
            foreach (var item in this._clients)
            {
                item.OnDisconnected(e);
            }

            this.Disconnected?.Invoke(this, e);

            this._isReconnecting = true;
        }

        /// <summary>
        /// Linear search that returns the first client whose RemotingId equals id, so if several
        /// clients share an id only the earliest registered one gets targeted events; on a miss it
        /// returns false with client set to null.
        /// </summary>
        private bool TryGetClient(int id, out IRemotingClient client)
        {
            foreach (var item in this._clients)
            {
                if (item.RemotingId == id)
                {
                    client = item;
                    return true;
                }
            }

            client = null;
            return false;
        }

        /// <summary>
        /// Binary, file, message, text and zip events reach only the client named by e.Target; an
        /// unmatched target drops the event without notice.
        /// </summary>
        private void Tcp_ReceivedBinary(object sender, ReceivedBinaryEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedBinary(e);
            }
        }

        private void Tcp_ReceivedError(object sender, ReceivedErrorEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedError(e);
            }

            // Errors also go to a client registered with RemotingId 0, so that client sees errors
            // addressed to any target in addition to the targeted one.
            if (this.TryGetClient(0, out client))
            {
                client.OnReceivedError(e);
            }
        }

        private void Tcp_ReceivedFile(object sender, ReceivedFileEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedFile(e);
            }
        }

        private void Tcp_ReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedMessage(e);
            }
        }

        private void Tcp_ReceivedText(object sender, ReceivedTextEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedText(e);
            }
        }

        private void Tcp_ReceivedZip(object sender, ReceivedZipEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnReceivedZip(e);
            }
        }

        #endregion

        #region Udp関連

        /// <summary>
        /// サーバーへUDPで送信する（送信側が大幅に早くなる代わりに受信パケットはロストする可能性がある）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public void UdpSendBinary(IRemoting sender, int message, byte[] data)
        {
            // Needs Connect to have created _udp, and there is no closed-state check or reconnect
            // as in the TCP Send methods. The datagram goes to the TCP remote endpoint, which
            // matches the server host, whose UDP socket is bound to its TCP listener's endpoint.
            this._udp.SendBinary(this._tcp.RemoteEndPoint, sender.RemotingId, message, data);
        }

        /// <summary>
        /// サーバーへUDPで送信する（送信側が大幅に早くなる代わりに受信パケットはロストする可能性がある）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        public void UdpSendMessage(IRemoting sender, int message)
        {
            // Same addressing as UdpSendBinary, with only the sender id and message number and no
            // payload.
            this._udp.SendMessage(this._tcp.RemoteEndPoint, sender.RemotingId, message);
        }

        #region UDPイベント登録

        /// <summary>
        /// UdpイベントハンドラーのAdd
        /// </summary>
        private void AddHandlersUdp()
        {
            if (this._udp == null)
            {
                return;
            }

            this._udp.ReceivedMessage += this.Udp_ReceivedMessage;
            this._udp.ReceivedBinary += this.Udp_ReceivedBinary;
        }

        /// <summary>
        /// UdpイベントハンドラーのRemove
        /// </summary>
        private void RemoveHandlersUdp()
        {
            if (this._udp == null)
            {
                return;
            }

            this._udp.ReceivedMessage -= this.Udp_ReceivedMessage;
            this._udp.ReceivedBinary -= this.Udp_ReceivedBinary;
        }

        #endregion

        #region UDPイベントハンドラー

        /// <summary>
        /// UDP events are routed by Target like the TCP ones, with no id-0 fallback.
        /// </summary>
        private void Udp_ReceivedMessage(object sender, UdpReceivedMessageEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnUdpReceivedMessage(e);
            }
        }
        private void Udp_ReceivedBinary(object sender, UdpReceivedBinaryEventArgs e)
        {
            IRemotingClient client = null;

            if (this.TryGetClient(e.Target, out client))
            {
                client.OnUdpReceivedBinary(e);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Send～メソッド

        /// <summary>
        /// サーバーへ送信する（このメソッド以外のSend～メソッドを使用した場合は全て上記のイベントで受け取ることになる）
        /// </summary>
        /// <param name="message"></param>
        public bool SendMessage(IRemoting sender, int message)
        {
            // Every Send method follows this pattern. An open TCP sends and returns true, and any
            // exception from the send returns false without reconnecting. A null or closed TCP
            // triggers ReConnect and returns false; the payload is not queued, so the caller has
            // to send again after reconnection.
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendMessage(sender.RemotingId, message);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // ReConnect runs on the caller's thread and finishes before this method returns false.
            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する（常に圧縮する）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public bool SendBinary(IRemoting sender, int message, byte[] data)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendBinary(sender.RemotingId, message, data);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する（圧縮の有無を指定できる）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="compress"></param>
        public bool SendBinary(IRemoting sender, int message, byte[] data, bool compress)
        {
            // Unlike the three-argument overload, the caller chooses compression for each call.
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendBinary(sender.RemotingId, message, data, compress);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorPrefix"></param>
        /// <param name="ex"></param>
        public bool SendError(IRemoting sender, int message, string errorPrefix, Exceptions.BaseException ex)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendError(sender.RemotingId, message, errorPrefix, ex);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="file"></param>
        public bool SendFile(IRemoting sender, int message, string fileInfo, string file)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    // The file path is handed to TcpClient.SendFile as given, so any exception
                    // raised while reading or sending it becomes a false return here.
                    this._tcp.SendFile(sender.RemotingId, message, fileInfo, file);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="canCompress"></param>
        public bool SendFile(IRemoting sender, int message, string fileInfo, byte[] data, bool canCompress)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendFile(sender.RemotingId, message, fileInfo, data, canCompress);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="text"></param>
        public bool SendText(IRemoting sender, int message, string text)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendText(sender.RemotingId, message, text);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="texts"></param>
        public bool SendText(IRemoting sender, int message, string[] texts)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendText(sender.RemotingId, message, texts);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="folder"></param>
        public bool SendZip(IRemoting sender, int message, string fileInfo, string folder)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    // Packing the folder happens inside TcpClient.SendZip; any exception it throws
                    // is turned into false.
                    this._tcp.SendZip(sender.RemotingId, message, fileInfo, folder);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="folder"></param>
        /// <param name="compressionLevel">圧縮率</param>
        public bool SendZip(IRemoting sender, int message, string fileInfo, string folder, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendZip(sender.RemotingId, message, fileInfo, folder, compressionLevel);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root"></param>
        /// <param name="fileList"></param>
        public bool SendZip(IRemoting sender, int message, string fileInfo, string root, List<string> fileList)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    // root and fileList are passed through unchanged; the list is neither copied
                    // nor checked here.
                    this._tcp.SendZip(sender.RemotingId, message, fileInfo, root, fileList);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        /// <summary>
        /// サーバーへ送信する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root"></param>
        /// <param name="fileList"></param>
        /// <param name="compressionLevel">圧縮率</param>
        public bool SendZip(IRemoting sender, int message, string fileInfo, string root, List<string> fileList, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            if (this._tcp != null && !this._tcp.IsClosed)
            {
                try
                {
                    this._tcp.SendZip(sender.RemotingId, message, fileInfo, root, fileList, compressionLevel);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            this.ReConnect();
            return false;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The timer handler comes off first so later ticks do not call ReConnect on closing
        /// sockets. NetworkChange.NetworkAvailabilityChanged is static and holds a reference to
        /// this instance until the handler is removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this._connectionKeeper.Elapsed -= ConnectionKeeper_Elapsed;
                    this._connectionKeeper.Stop();

                    NetworkChange.NetworkAvailabilityChanged -= this.NetworkChange_NetworkAvailabilityChanged;

                    // Handlers are removed before Close, so events raised while closing are not
                    // forwarded to registered clients.
                    this.RemoveHandlersTcp();
                    this.RemoveHandlersUdp();

                    try
                    {
                        this._tcp.Close();
                    }
                    catch { }

                    try
                    {
                        // The empty catch also covers _udp being null when Connect was never
                        // called.
                        this._udp.Close();
                    }
                    catch { }
                }
            }
            // Set outside the disposing branch, so Dispose(false) marks the instance disposed
            // without releasing anything.
            disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region 再接続
        /// <summary>
        /// Blocks re-entry into ReConnect: Send methods, the keeper timer and network events can
        /// all call it, and a call made while this flag is set returns at once.
        /// </summary>
        private bool _isBusyOnReConnect = false;

        #region ConnectionKeeper_Elapsed
        /// <summary>
        /// Each 10-second tick works in one of two modes. After a known loss it calls ReConnect
        /// only if TCP reports closed; otherwise it pings _host with a 1000 ms timeout. A failed or
        /// throwing ping only sets _isReconnecting, so a ping lost at t=10 s leads to a reconnect
        /// at the t=20 s tick, and only if TCP is closed by then.
        /// </summary>
        private void ConnectionKeeper_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._isReconnecting)
            {
                // 切断が分かっている
                if (this._tcp.IsClosed)
                {
                    this.ReConnect();
                }
            }
            else
            {
                try
                {
                    // Pingでテスト
                    System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                    var pingResult = ping.Send(_host, 1000);

                    if (pingResult.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        Console.WriteLine("Pingに成功。");
                    }
                    else
                    {
                        this._isReconnecting = true;
                    }
                }
                catch
                {
                    this._isReconnecting = true;
                }
            }
        }
        #endregion
        #region ReConnect
        /// <summary>
        /// サーバーへの再接続を試みる
        /// </summary>
        private void ReConnect()
        {
            // Returns early while a reconnect is running or while the current TCP is still open,
            // so Send failures on an open socket never replace it.
            if (this._isBusyOnReConnect || !this._tcp.IsClosed)
            {
                return;
            }

            try
            {
                this._isBusyOnReConnect = true;

                // Loopback hosts skip the availability check, because
                // NetworkInterface.GetIsNetworkAvailable ignores the loopback interface and a
                // local server can be reachable with no network up.
                if (NetworkInterface.GetIsNetworkAvailable() || this._host == "127.0.0.1" || this._host == "::1")
                {
                    // 共通の設定を登録
                    var isSupportCompression = this._tcp.SupportCompression;
                    var isSupportEncryption = this._tcp.SupportEncryption;

                    // イベントハンドラーをクリアし、新しく作成した方を登録
                    this.RemoveHandlersTcp();
                    // The closed instance is discarded, not reconnected; the two flags were saved
                    // above because they live on the TcpClient and would otherwise be lost with
                    // it.
                    this._tcp = new TcpClient();
                    this.AddHandlersTcp();

                    // 設定を登録
                    this._tcp.SupportCompression = isSupportCompression;
                    this._tcp.SupportEncryption = isSupportEncryption;

                    // 接続
                    this._tcp.Connect(this._host, this._port);

                    // UDPも新しいTCPのローカルエンドポイントに合わせて作り直す
                    this.RemoveHandlersUdp();
                    try
                    {
                        this._udp?.Close();
                    }
                    catch { }
                    this._udp = new UdpClient(this._tcp.LocalEndPoint);
                    this.AddHandlersUdp();

                    // Cleared once Connect returns and UDP is rebound; Tcp_Connected clears it as well.
                    this._isReconnecting = false;
                }
                else
                {
                    try
                    {
                        // Thrown and caught in place, so it is only logged and never leaves
                        // ReConnect; a later Send call or timer tick tries again.
                        throw new Exceptions.BaseException(Logs.LogLevel.Message, 4100,
                            "ネットワークに接続されていません。", null);
                    }
                    catch (Exceptions.BaseException ex)
                    {
                        Logs.Log.WriteException(ex);
                    }
                }
            }
            catch
            {
                // Any failure, including an exception from Connect, closes the new TcpClient and
                // leaves it closed for the next attempt.
                this._tcp.Close();
            }
            finally
            {
                // Cleared in finally so an exception cannot leave reconnection blocked for good.
                this._isBusyOnReConnect = false;
            }
        }

        /// <summary>
        /// An open connection to a loopback host ignores availability changes. Otherwise,
        /// availability calls ReConnect, which still does nothing while TCP is open. Loss of
        /// availability closes TCP, which lets a later ReConnect pass its open-socket check.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (!this._tcp.IsClosed)
            {
                if (this._host == "127.0.0.1" || this._host == "::1")
                {
                    return;
                }
            }

            if (e.IsAvailable)
            {
                // ネットワーク接続状態が確立されていれば、再接続を試みる。
                this.ReConnect();
            }
            else
            {
                // ネットワーク接続状態が断たれたことを明示的に示す。
                try
                {
                    this._tcp.Close();
                }
                catch { }
            }
        }
        #endregion
        #endregion
    }
}
