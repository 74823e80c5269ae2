/*
 * Listens on one TCP endpoint, accepts connections asynchronously, wraps each accepted socket in a
 * TcpClient from the overridable CreateClient, and keeps live clients in a synchronized list
 * capped by MaxClients. Each accepted client's receive events are re-raised by the server, so
 * subscribers handle all clients through one set of events and read the client from the event
 * args. A client's disconnect removes it from the list. Broadcast methods lock the list and call
 * the matching send on each client; Close stops listening, then closes and removes every client.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;

using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Net.Tcp
{
    //このクラスは、新たにTcp通信を扱いたい場合はここを継承して利用するべきです。
    public class TcpServer : IDisposable
    {
        /// <summary>
        /// Serializes use of the listening socket between StopListen and the accept callback, which
        /// can run at the same time on an I/O thread.
        /// </summary>
        private readonly object syncSocket = new object();
        private Socket _server;
        private ServerState _serverState;
        private IPEndPoint _socketEP;
        /// <summary>
        /// Connected clients. Broadcasts and CloseAllClients hold SyncRoot while iterating, so Add
        /// and Remove from other threads wait until they finish.
        /// </summary>
        private SynchronizedCollection<TcpClient> _acceptedClients;
        /// <summary>
        /// Checked in AcceptCallback and set to 100 by the constructor; connections over the cap
        /// are accepted at the socket level and then closed at once.
        /// </summary>
        private int _maxClients;

        public virtual void Dispose()
        {
            this.Close();
        }

        public event ServerEventHandler ClientAccepted;

        protected virtual void OnClientAccepted(ServerEventArgs e)
        {
            if (this.ClientAccepted != null)
            {
                this.ClientAccepted(this, e);
            }
        }

        public event ServerEventHandler ClientDisconnected;

        protected virtual void OnClientDisconnected(ServerEventArgs e)
        {
            if (this.ClientDisconnected != null)
            {
                this.ClientDisconnected(this, e);
            }
        }

        /// <summary>
        /// The Received events are forwarded unchanged from whichever accepted client raised them;
        /// e.Client identifies that client.
        /// </summary>
        public event ReceivedMessageEventHandler ReceivedMessage;

        protected virtual void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            if (this.ReceivedMessage != null)
            {
                this.ReceivedMessage(this, e);
            }
        }

        public event ReceivedBinaryEventHandler ReceivedBinary;

        protected virtual void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            if (this.ReceivedBinary != null)
            {
                this.ReceivedBinary(this, e);
            }
        }

        public event ReceivedTextEventHandler ReceivedText;

        protected virtual void OnReceivedText(ReceivedTextEventArgs e)
        {
            if (this.ReceivedText != null)
            {
                this.ReceivedText(this, e);
            }
        }

        public event ReceivedFileEventHandler ReceivedFile;

        protected virtual void OnReceivedFile(ReceivedFileEventArgs e)
        {
            if (this.ReceivedFile != null)
            {
                this.ReceivedFile(this, e);
            }
        }

        public event ReceivedZipEventHandler ReceivedZip;

        protected virtual void OnReceivedZip(ReceivedZipEventArgs e)
        {
            if (this.ReceivedZip != null)
            {
                this.ReceivedZip(this, e);
            }
        }

        public event ReceivedErrorEventHandler ReceivedError;

        protected virtual void OnReceivedError(ReceivedErrorEventArgs e)
        {
            if (this.ReceivedError != null)
            {
                this.ReceivedError(this, e);
            }
        }

        protected Socket Server
        {
            get { return _server; }
        }

        /// <summary>
        /// サーバーの状態を取得します。
        /// </summary>
        public ServerState ServerState
        {
            get { return _serverState; }
        }

        /// <summary>
        /// 自身の待受しているエンドポイントを返します。
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get { return _socketEP; }
        }

        /// <summary>
        /// 接続済みのクライアント一覧を返します。
        /// </summary>
        public virtual SynchronizedCollection<TcpClient> AcceptedClients
        {
            get { return _acceptedClients; }
        }

        public int MaxClients
        {
            get { return _maxClients; }
            set { _maxClients = value; }
        }

        /// <summary>
        /// The listening socket is created only here and discarded by StopListen, so after
        /// StopListen or Close this instance cannot Listen again.
        /// </summary>
        public TcpServer()
        {
            this.MaxClients = 100;//デフォルトで最大接続数を100に
            _server = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp);
            _acceptedClients = new SynchronizedCollection<TcpClient>();
        }

        /// <summary>
        /// クライアントから接続を受け入れます。
        /// </summary>
        /// <param name="host">待ち受けに使用するローカルのIPアドレス</param>
        /// <param name="portNum">待ち受けに使用するポート番号</param>
        /// <param name="backlog">保留中の接続のキューの最大長</param>
        public void Listen(string host, int portNum, int backlog)
        {
            if (_server == null)
                throw new ApplicationException("破棄されています。");
            if (this.ServerState == ServerState.Listening)
                throw new ApplicationException("すでにListen中です。");

            // A null host binds to every local IPv4 interface, and a literal address is used
            // directly. Any other name is resolved, and the first IPv4 address wins; with only
            // IPv6 results, the last one is used. For example, a name resolving to IPv6 A, IPv4 B,
            // IPv4 C binds to B. If it resolves to neither family, ipAny stays null from the
            // failed TryParse and the IPEndPoint constructor throws.
            IPAddress ipAny = IPAddress.Any;

            //静的アドレスが指定されていたら、それを使用し、指定されていなかったら IPADDRESS_ANYを使用する
            if ((host != null) && !(IPAddress.TryParse(host, out ipAny)))
            {
                //静的アドレス指定がドメインならば或はホスト名ならば
                bool isDone = false;
                foreach (IPAddress ipaddress in Dns.GetHostEntry(host).AddressList)
                {
                    switch (ipaddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork: // IPv4 
                            ipAny = ipaddress;
                            isDone = true;
                            break;

                        case AddressFamily.InterNetworkV6: //IPv6
                            ipAny = ipaddress;
                            break;
                    }//switch
                    if (isDone) break;//大本の for ループを抜け出す
                }// foreach
            }//if
            _socketEP = new IPEndPoint(ipAny, portNum);
            _server.Bind(_socketEP);
            //ソケットを待受状態にし、接続要求キューをbacklogの数に設定する
            _server.Listen(backlog);
            // State changes only after Bind and Listen succeed, so a failed bind leaves it
            // unchanged. The first accept is posted next, and AcceptCallback re-posts after each
            // connection.
            _serverState = ServerState.Listening;

            //コールバックを設定し、非同期的な受け入れを開始
            _server.BeginAccept(this.AcceptCallback, null);
        }

        /// <summary>
        /// Uses a pending-connection backlog of 100.
        /// </summary>
        public void Listen(string host, int portNum)
        {
            Listen(host, portNum, 100);
        }

        /// <summary>
        /// Closing the listening socket completes any pending BeginAccept, whose callback then
        /// fails EndAccept or finds null and returns without re-posting. Repeated calls return
        /// early, and accepted clients stay connected.
        /// </summary>
        public void StopListen()
        {
            lock (syncSocket)
            {
                if (_server == null)
                    return;

                _server.Close();
                _server = null;

                _serverState = ServerState.Stopped;
            }
        }

        /// <summary>
        /// Stops accepting before the clients are closed, so no further accepts are posted while
        /// the list is emptied.
        /// </summary>
        public void Close()
        {
            this.StopListen();
            this.CloseAllClients();
        }

        /// <summary>
        /// Removal comes first, so the list never holds a client that is closing. If Close in turn
        /// raises Disconnected, the second Remove in Client_Disconnected finds nothing and only
        /// ClientDisconnected is raised.
        /// </summary>
        public void CloseClient(TcpClient client)
        {
            _acceptedClients.Remove(client);
            client.Close();
        }

        /// <summary>
        /// 全てのクライアントを切断します。
        /// </summary>
        public void CloseAllClients()
        {
            // Holding SyncRoot keeps accepts and disconnects from changing the list between the
            // Count check and index 0. Each CloseClient removes that entry, so the loop ends, and
            // the lock is reentrant on this thread, so the nested Remove does not block.
            lock (_acceptedClients.SyncRoot)
            {
                while (_acceptedClients.Count > 0)
                {
                    this.CloseClient(_acceptedClients[0]);
                }
            }
        }

        /// <summary>
        /// 全クライアントにメッセージを送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        public void SendMessageToAll(int target, int message)
        {
            // Iterating under SyncRoot stops a concurrent add or disconnect from invalidating the
            // foreach; an exception from one client's send ends the loop for the clients after it.
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendMessage(target, message);
                }
            }
        }

        /// <summary>
        /// 全クライアントにバイナリーを送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="compress">圧縮するかどうか</param>
        public void SendBinaryToAll(int target, int message, byte[] data, bool compress)
        {
            // Every client gets the same array reference, and compression is decided per call.
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendBinary(target, message, data, compress);
                }
            }
        }

        public void SendBinaryToAll(int target, int message, byte[] data)
        {
            // Sends uncompressed.
            this.SendBinaryToAll(target, message, data, false);
        }

        /// <summary>
        /// 全クライアントに文字列を送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="text"></param>
        public void SendTextToAll(int target, int message, string text)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendText(target, message, text);
                }
            }
        }

        /// <summary>
        /// 全クライアントに文字列を送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="texts"></param>
        public void SendTextToAll(int target, int message, string[] texts)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendText(target, message, texts);
                }
            }
        }

        /// <summary>
        /// 全クライアントにファイルを送信します
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="file">ファイル名 </param>
        public void SendFileToAll(int target, int message, string fileInfo, string file)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendFile(target, message, fileInfo, file);
                }
            }
        }

        /// <summary>
        /// 全クライアントにファイルを送信する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="data"></param>
        /// <param name="canCompress">圧縮するかどうか</param>
        public void SendFileToAll(int target, int message, string fileInfo, byte[] data, bool canCompress)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendFile(target, message, fileInfo, data, canCompress);
                }
            }
        }

        /// <summary>
        /// 全クライアントにフォルダを圧縮してファイルを送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
		/// <param name="fileInfo"></param>
        /// <param name="folder">圧縮するディレクトリ</param>
        public void SendZipToAll(int target, int message, string fileInfo, string folder)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendZip(target, message, fileInfo, folder);
                }
            }
        }

        /// <summary>
        /// 全クライアントにフォルダを圧縮してファイルを送信します。　compressionLevelはクライアント個別で大丈夫
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
		/// <param name="fileInfo"></param>
        /// <param name="folder">圧縮するディレクトリ</param>
        /// <param name="compressionLevel">圧縮レベル</param>
        public void SendZipToAll(int target, int message, string fileInfo, string folder, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendZip(target, message, fileInfo, folder, compressionLevel);
                }
            }
        }

        /// <summary>
        /// 全クライアントにファイル一覧を指定フォルダの先で指定し、圧縮してファイルを送信します。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root">ファイルリストのルートフォルダ</param>
        /// <param name="fileList">圧縮するファイルのルートフォルダからのパスのリスト</param>
        public void SendZipToAll(int target, int message, string fileInfo, string root, List<string> fileList)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendZip(target, message, fileInfo, root, fileList);
                }
            }
        }

        /// <summary>
        /// 全クライアントにファイル一覧を指定フォルダの先で指定し、圧縮してファイルを送信します。  compressionLevelはクライアント個別で大丈夫
        /// </summary>
        /// <param name="target"></param>
        /// <param name="message"></param>
        /// <param name="fileInfo"></param>
        /// <param name="root">ファイルリストのルートフォルダ</param>
        /// <param name="fileList">圧縮するファイルのルートフォルダからのパスのリスト</param>
        /// <param name="compressionLevel">圧縮レベル</param>
        public void SendZipToAll(int target, int message, string fileInfo, string root, List<string> fileList, Ionic.Zlib.CompressionLevel compressionLevel)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendZip(target, message, fileInfo, root, fileList, compressionLevel);
                }
            }
        }

        /// <summary>
        /// Unlike the other broadcasts this one is virtual, so a subclass can change how errors
        /// reach all clients.
        /// </summary>
        public virtual void SendErrorToAll(int target, int message, string prefix, IXTERIX.Exceptions.BaseException ex)
        {
            lock (_acceptedClients.SyncRoot)
            {
                foreach (TcpClient cli in _acceptedClients)
                {
                    cli.SendError(target, message, prefix, ex);
                }
            }
        }

        /// <summary>
        /// Override to return a TcpClient subclass; AcceptCallback attaches the server's handlers
        /// to whatever this returns.
        /// </summary>
        protected virtual TcpClient CreateClient(Socket soc)
        {
            return new TcpClient(soc);
        }

        //クライアントからの接続があるまで待機する
        private void AcceptCallback(IAsyncResult ar)
        {
            //クライアントからの接続を受け入れる
            Socket currentClient = null;
            // EndAccept runs under syncSocket, so StopListen cannot close the socket between the
            // null check and the call. A failure, for instance after the socket was closed, stops
            // listening and ends the accept loop without re-posting.
            try
            {
                lock (syncSocket)
                {
                    if (_server != null)
                    {
                        currentClient = _server.EndAccept(ar);
                    }
                    else
                    {
                        this.StopListen();
                        return;
                    }
                }
            }
            catch
            {
                this.StopListen();
                return;
            }
            // Wrapped before the cap check, so both branches have a TcpClient: one to register,
            // the other to close.
            TcpClient currrentClient = this.CreateClient(currentClient);
            //上限に引っかかっていたら、アクセプトしない
            if (_acceptedClients.Count < this.MaxClients)
            {
                _acceptedClients.Add(currrentClient);
                // Handlers are attached before ClientAccepted and StartReceive, so no event from
                // this client can fire unobserved.
                currrentClient.Disconnected += this.Client_Disconnected;
                currrentClient.ReceivedBinary += this.Client_ReceivedBinary;
                currrentClient.ReceivedText += this.Client_ReceivedText;
                currrentClient.ReceivedFile += this.Client_ReceivedFile;
                currrentClient.ReceivedZip += this.Client_ReceivedZip;
                currrentClient.ReceivedError += this.Client_ReceivedError;
                currrentClient.ReceivedMessage += this.Client_ReceivedMessage;
                this.OnClientAccepted(new ServerEventArgs(currrentClient));
                // A ClientAccepted handler may have closed the client, so receiving starts only if
                // it is still open.
                if (!currrentClient.IsClosed)
                {
                    //受信待ち受けを開始
                    currrentClient.StartReceive();
                }
            }//count <maxclient
            else
            {
                currrentClient.Close();
            }
            //コールバックを設定し、非同期的な受け入れを開始
            lock (syncSocket)
            {
                // Re-posts the next accept unless StopListen ran meanwhile; this chaining keeps
                // the server accepting one connection after another.
                if (_server != null)
                {
                    _server.BeginAccept(this.AcceptCallback, null);
                }
            }
        }

        /// <summary>
        /// The client leaves the list before ClientDisconnected is raised, so handlers see the list
        /// without it.
        /// </summary>
        private void Client_Disconnected(object sender, EventArgs e)
        {
            _acceptedClients.Remove((TcpClient)sender);
            this.OnClientDisconnected(new ServerEventArgs((TcpClient)sender));
        }

        private void Client_ReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            this.OnReceivedMessage(e);
        }

        private void Client_ReceivedBinary(object sender, ReceivedBinaryEventArgs e)
        {
            this.OnReceivedBinary(e);
        }

        private void Client_ReceivedText(object sender, ReceivedTextEventArgs e)
        {
            this.OnReceivedText(e);
        }

        private void Client_ReceivedFile(object sender, ReceivedFileEventArgs e)
        {
            this.OnReceivedFile(e);
        }

        private void Client_ReceivedZip(object sender, ReceivedZipEventArgs e)
        {
            this.OnReceivedZip(e);
        }

        private void Client_ReceivedError(object sender, ReceivedErrorEventArgs e)
        {
            this.OnReceivedError(e);
        }
    }
}
