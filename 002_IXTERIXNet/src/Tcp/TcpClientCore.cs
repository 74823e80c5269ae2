/*
 * Frames outgoing payloads with an 8-byte header, made of a fixed marker int and a length int, and
 * reassembles incoming bytes into whole payloads that it hands to a subclass through OnReceived.
 * Sends go into a queue that one background worker drains. Received frames are parsed on the
 * socket callback thread, queued, and delivered by a second worker, so OnReceived runs apart from
 * the receive callback. Receiving needs StartReceive, which Connect calls itself; Close tears down
 * the socket, the queues and the buffer once under a lock, then raises Disconnected after
 * releasing it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;

using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Net.Tcp
{
    //このクラスは、新たにTcp通信を扱いたい場合はここを継承して利用するべきです。
    public abstract class TcpClientCore : IDisposable
    {
        /// <summary>
        /// Written as the first 4 bytes of every frame; a received frame whose first int differs
        /// closes the connection. Both ints use BitConverter's machine byte order.
        /// </summary>
        private const int Magic = 1296646484;
        /// <summary>
        /// 4-byte marker plus 4-byte payload length.
        /// </summary>
        private const int HeaderLength = 8;

        /// <summary>
        /// Guards the socket against concurrent EndReceive, BeginReceive, Send and Close calls from
        /// the callback thread, the worker threads and callers.
        /// </summary>
        private readonly object syncSocket = new object();
        private BackgroundWorker ReceiveWorker;
        private BackgroundWorker SendWorker;
        /// <summary>
        /// Completed payloads waiting for the receive worker; the producer and the consumer both
        /// lock on the queue object itself.
        /// </summary>
        private Queue<byte[]> _receiveQueue = new Queue<byte[]>();
        private Queue<byte[]> _sendQueue = new Queue<byte[]>();

        private Socket _socket;
        private IPEndPoint _localEndPoint;
        private IPEndPoint _remoteEndPoint;
        private int _maxReceiveLength;
        /// <summary>
        /// Accumulates callback bytes until at least one full frame is present. It is null before
        /// StartReceive and again after Close, and StartReceive uses that null to detect a repeated
        /// call.
        /// </summary>
        private MemoryStream _received;

        /// <summary>
        /// Receives one payload at a time, header already stripped, in arrival order.
        /// </summary>
        protected abstract void OnReceived(byte[] data);

        public event EventHandler Connected;

        protected virtual void OnConnected(EventArgs e)
        {
            if (this.Connected != null)
            {
                this.Connected(this, e);
            }
        }

        public event EventHandler Disconnected;

        protected virtual void OnDisconnected(EventArgs e)
        {
            if (this.Disconnected != null)
            {
                this.Disconnected(this, e);
            }
        }

        protected Socket Client
        {
            get { return _socket; }
        }

        public IPEndPoint LocalEndPoint
        {
            get { return _localEndPoint; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return _remoteEndPoint; }
        }

        /// <summary>
        /// True once Close has run; the socket field is never reassigned afterwards, so a closed
        /// instance cannot connect again.
        /// </summary>
        public bool IsClosed
        {
            get { return _socket == null; }
        }

        /// <summary>
        /// Limits both the number of buffered bytes and any declared payload length; the default
        /// int.MaxValue leaves both checks effectively off until a subclass lowers it.
        /// </summary>
        protected int MaxReceiveLenght
        {
            get { return _maxReceiveLength; }
            set { _maxReceiveLength = value; }
        }

        protected MemoryStream Received
        {
            get { return _received; }
        }

        /// <summary>
        /// Creates an unconnected IPv4 TCP socket, whose endpoints stay null until Connect
        /// succeeds.
        /// </summary>
        public TcpClientCore()
            : this(new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp))
        { }

        /// <summary>
        /// Fits sockets already connected, such as server-accepted ones, where both endpoints can
        /// be read right away.
        /// </summary>
        public TcpClientCore(Socket soc)
        {
            ReceiveWorker = new BackgroundWorker();
            ReceiveWorker.DoWork += Worker_DoWork;
            ReceiveWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            SendWorker = new BackgroundWorker();
            SendWorker.DoWork += SendWorker_DoWork;
            SendWorker.RunWorkerCompleted += SendWorker_RunWorkerCompleted;

            this.MaxReceiveLenght = int.MaxValue;
            _socket = soc;

            _localEndPoint = (IPEndPoint)soc.LocalEndPoint;
            _remoteEndPoint = (IPEndPoint)soc.RemoteEndPoint;
        }

        /// <summary>
        /// Resolves the host through AddressHelper and rejects a null result, then connects
        /// synchronously and refreshes the endpoints. Only after that does it start receiving and
        /// raise Connected. A closed or already connected instance throws instead of reconnecting.
        /// </summary>
        public void Connect(string host,int port)
        {
            if (this.IsClosed)
                throw new ApplicationException("閉じています。");
            if (_socket.Connected)
                throw new ApplicationException("すでに接続されています。");

            IPAddress ad = AddressHelper.GetIpAddress(host);
            if (ad == null)
                throw new ApplicationException("ホストまたはIPアドレスが不正です。");

            IPEndPoint ep = new IPEndPoint(ad, port);

            _socket.Connect(ep);
            _localEndPoint = (IPEndPoint)_socket.LocalEndPoint;
            _remoteEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
            // Receiving starts before Connected fires, so a handler that sends immediately already
            // has the receive loop running for the reply.
            this.StartReceive();
            this.OnConnected(new EventArgs());
        }

        public void Close()
        {
            // Teardown runs under syncSocket so a receive callback or a send cannot use the socket
            // mid-teardown; the early return makes repeated Close calls harmless and Disconnected
            // fire once.
            lock (syncSocket)
            {
                if (this.IsClosed)
                    return;

                //通信を終了する。
                try
                {
                    // Shutdown throws on a socket that was never connected; the empty catch lets
                    // Close still clear its state in that case.
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Close();
                }
                catch
                { }

                try
                {
                    if (_sendQueue != null) _sendQueue.Clear();
                }
                catch
                {
                }
                try
                {
                    if (_receiveQueue != null) _receiveQueue.Clear();
                }
                catch
                {
                }

                // IsClosed tests this null, and OnSend and ReceivedCallback check it before
                // touching the socket.
                _socket = null;

                //stream解放
                if (_received != null)
                {
                    _received.Close();
                    _received = null;
                }
            }

            // Raised after the lock is released, so handlers never run while syncSocket is held.
            this.OnDisconnected(new EventArgs());
        }

        /// <summary>
        /// Builds one frame of marker, length and payload, so a 10-byte payload becomes an 18-byte
        /// frame. The frame is queued and the send worker is started if idle, so the call returns
        /// before the bytes are written and a later send failure is only logged. A null payload
        /// throws at data.Length before anything is queued.
        /// </summary>
        protected virtual void Send(byte[] data)
        {
            if (this.IsClosed)
                throw new ApplicationException("閉じています。");

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(BitConverter.GetBytes(Magic), 0, 4);
                ms.Write(BitConverter.GetBytes(data.Length), 0, 4);
                ms.Write(data, 0, data.Length);

                //送信キューへのエンキュー
                lock (_sendQueue)
                {
                    _sendQueue.Enqueue(ms.ToArray());
                }
                try
                {
                    // If the worker is already running, its loop or its completion handler picks
                    // up the new frame.
                    if (!SendWorker.IsBusy)
                    {
                        SendWorker.RunWorkerAsync();
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4001, "TCP送信開始中にエラーが発生しました。", _remoteEndPoint, ex, data);
                    }
                    catch (IXTERIX.Exceptions.BaseException ex2)
                    {
                        Log.WriteException(ex2);
                    }
                }
            }
        }

        //実際に送信するメソッド
        private void OnSend(byte[] data)
        {
            string logName = "IXTERIX.Communication.OnSend";
            // After Close the frame is dropped without error.
            if (_socket == null) return;
            try
            {
                Log.WriteEntry(logName, string.Format("{0}に {1}バイトのデータの送信を開始しました。", _socket.RemoteEndPoint.ToString(), data.Length), LogLevel.Debug,
                    SharedFunction.ArrayToDictionaly(new string[] { "ip", _socket.RemoteEndPoint.ToString() }));
                // The Connected check and Send share the lock, so Close cannot run between them.
                lock (syncSocket)
                {
                    if (_socket.Connected)
                    {
                        _socket.Send(data);
                    }
                }
                Log.WriteEntry(logName, string.Format("{0}に {1}バイトのデータを送信しました。", _socket.RemoteEndPoint.ToString(), data.Length), LogLevel.Debug,
                    SharedFunction.ArrayToDictionaly(new string[] { "ip", _socket.RemoteEndPoint.ToString() }));
            }
            catch (Exception ex)
            {
                try
                {
                    // The failure is logged with the first 1024 frame bytes, header included; the
                    // frame is not retried and the connection stays open.
                    throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4002, "送信中にエラーが発生しました。", _remoteEndPoint, ex, data);
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Allocates the reassembly buffer and posts the first asynchronous read of up to 1024
        /// bytes. A second call throws because the buffer already exists.
        /// </summary>
        public void StartReceive()
        {
            if (this.IsClosed)
                throw new ApplicationException("閉じています。");
            if (_received != null)
                throw new ApplicationException("StartReceiveがすでに呼び出されています。");

            byte[] buffer = new byte[1024];

            _received = new MemoryStream();

            // The buffer is passed as the state object, so every later callback reuses this same
            // array for the next read.
            _socket.BeginReceive(
                buffer,
                0, buffer.Length,
                SocketFlags.None,
                this.ReceivedCallback,
                buffer);
        }

        /// <summary>
        /// Runs on an I/O thread for each completed read. It appends the bytes, extracts every
        /// complete frame, queues the payloads and posts the next read; any protocol violation or
        /// exception closes the connection.
        /// </summary>
        private void ReceivedCallback(IAsyncResult ar)
        {
            try
            {
                // Starts at -1, so an EndReceive that throws, or a socket already nulled by Close,
                // falls into the close path below.
                int len = -1;
                try
                {
                    if (_socket != null)
                    {
                        lock (syncSocket) //最初にsyncSocketをロックする点に注意 リソースの排他制御
                        {
                            len = _socket.EndReceive(ar);
                        }
                    }
                }
                catch
                {
                }
                //切断されている場合は、0か-1が返ってくる
                if (len <= 0)
                {
                    this.Close();
                    return;
                }

                // Same array given to BeginReceive; only its first len bytes are new.
                byte[] bufReadTemp = (byte[])ar.AsyncState;
                // Appends at the current position, which the loop below always leaves at the end
                // of the stream.
                _received.Write(bufReadTemp, 0, len);//キャッシュに書き込む

                //Magicがないストリーム処理をしようとして、メモリーをすごく食うことがあるための予防
                if (_received.Length > this.MaxReceiveLenght)
                {
                    this.Close();
                    return;
                }

                // Loops so that one read carrying several frames yields all of them. For example,
                // 30 bytes holding an 18-byte and a 12-byte frame (payloads 10 and 4) produce two
                // payloads and leave an empty buffer.
                while (_received.Length >= HeaderLength)
                {
                    byte[] headerBuff = new byte[HeaderLength];
                    // The header is always at offset 0, because after each extracted frame the
                    // remainder is copied into a fresh stream.
                    _received.Seek(0L, SeekOrigin.Begin);
                    _received.Read(headerBuff, 0, HeaderLength);
                    //ここでMagicが無いということは、なにかがこのポートをスキャンしているか、想定外のストリームが流れた
                    //ので、切断する。
                    if (BitConverter.ToInt32(headerBuff, 0) != Magic)
                    {
                        this.Close();
                        return;
                    }
                    // Length of the payload alone, excluding the 8 header bytes.
                    int messageLength = BitConverter.ToInt32(headerBuff, 4);

                    //メッセージ長さ保護
                    //長さが明らかにおかしいとき
                    //攻撃を仕掛けられて、メモリを食いつぶされないように事前に弾く
                    if (messageLength < 0 || messageLength > this.MaxReceiveLenght)
                    {
                        this.Close();
                        return;
                    }

                    //ストリーム全部が溜まっている場合の、受信キューへのエンキュー
                    if (_received.Length >= messageLength + _received.Position)
                    {
                        //今溜まっているメッセージを取得
                        byte[] message = new byte[messageLength];
                        // Reached once Length is at least Position (8) plus messageLength; a
                        // 10-byte payload needs 18 buffered bytes. The sum is computed as a long,
                        // so a length near int.MaxValue cannot overflow. A zero-length payload
                        // skips the read and queues an empty array.
                        if (message.Length > 0)
                        {
                            _received.Read(message, 0, message.Length);
                        }

                        //MemoryStream を すっきりさせます。
                        byte[] remaining;
                        // Bytes beyond this frame move into a new stream whose position ends at
                        // its end, ready for the next pass or the next append.
                        if (_received.Length > _received.Position)
                        {
                            remaining = new byte[_received.Length - _received.Position];
                            _received.Read(remaining, 0, remaining.Length);
                            _received.Close();
                            _received = new MemoryStream();
                            _received.Write(remaining, 0, remaining.Length);
                        }
                        else
                        {
                            _received.Close();
                            _received = new MemoryStream();
                        }

                        //受信バッファ
                        lock (_receiveQueue)
                        {
                            // Handed to the worker rather than to OnReceived here, so handlers run
                            // on the worker thread and do not hold up this callback.
                            _receiveQueue.Enqueue(message);
                        }

                        //受信ワーカーを動かす
                        lock (ReceiveWorker)
                        {
                            // Locking ReceiveWorker makes the IsBusy check and the start atomic
                            // with the same check in Worker_RunWorkerCompleted, so those two
                            // places cannot both call RunWorkerAsync.
                            if (!ReceiveWorker.IsBusy)
                            {
                                ReceiveWorker.RunWorkerAsync();
                            }
                        }
                    }
                    else
                    {
                        // The frame is incomplete: the append position goes back to the end and
                        // the header is parsed again when more bytes arrive.
                        _received.Seek(0L, SeekOrigin.End);
                        break;
                    }
                }// while
				//再度ReceivedCallBackを登録する前にロック
                lock (syncSocket)
                {
                    //再度ReceiveCallbackを登録
                    _socket.BeginReceive(
                        bufReadTemp,
                        0, bufReadTemp.Length,
                        SocketFlags.None,
                        this.ReceivedCallback,
                        bufReadTemp);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from BeginReceive on a socket closed meanwhile, is
                // logged with up to 1024 buffered bytes and then closes the connection. Id 4010
                // marks platform socket errors and 4011 marks all others; the dump is skipped if
                // the buffer is already null.
                try
                {
                    if (ex is System.Net.Sockets.SocketException)
                    {
                        throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4010, "TCP受信中にソケットエラーが発生しました。ソケットは閉じられます。", _remoteEndPoint, ex, _received);
                    }
                    else
                    {
                        throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4011, "TCP受信中にエラーが発生しました。ソケットは閉じられます。", _remoteEndPoint, ex, _received);
                    }
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
                try
                {
                    //例外が起こったら、ソケットを閉じる。
                    this.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Drains the receive queue in order on a background thread. An exception from OnReceived
        /// ends this pass and is logged with that payload; the remaining payloads stay queued and
        /// the completion handler restarts the worker for them.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] mess = null;
            try
            {
                while (_receiveQueue.Count > 0)
                {
                    lock (_receiveQueue)
                    {
                        mess = _receiveQueue.Dequeue();
                    }
                    OnReceived(mess);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4012, "TCP受信バッファ処理中にエラーが発生しました。", _remoteEndPoint, ex, mess);
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Covers payloads queued after the loop saw an empty queue but while IsBusy was still
        /// true, when ReceivedCallback could not start the worker.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (_receiveQueue.Count > 0)
                {
                    lock (ReceiveWorker)
                    {
                        if (!ReceiveWorker.IsBusy)
                        {
                            ReceiveWorker.RunWorkerAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4013, "TCP受信完了中にエラーが発生しました。", _remoteEndPoint, ex);
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Frames go out one after another in queue order, so frames from concurrent Send calls are
        /// never written at the same time.
        /// </summary>
        private void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] mess = null;
            try
            {
                while (_sendQueue.Count > 0)
                {
                    lock (_sendQueue)
                    {
                        mess = _sendQueue.Dequeue();
                    }
                    OnSend(mess);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4003, "TCP送信中にエラーが発生しました。", _remoteEndPoint, ex, mess);
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Restarts the worker for frames queued while it was finishing its loop.
        /// </summary>
        private void SendWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (_sendQueue.Count > 0)
                {
                    if (!SendWorker.IsBusy)
                    {
                        SendWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new IXTERIX.Exceptions.SocketException(LogLevel.Error, 4004, "TCP送信完了中にエラーが発生しました。", _remoteEndPoint, ex);
                }
                catch (IXTERIX.Exceptions.BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Detaching the handlers first means any later RunWorkerAsync does no work; Close then
        /// raises Disconnected if the connection is still open.
        /// </summary>
        public virtual void Dispose()
        {
            ReceiveWorker.DoWork -= Worker_DoWork;
            ReceiveWorker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            SendWorker.DoWork -= SendWorker_DoWork;
            SendWorker.RunWorkerCompleted -= SendWorker_RunWorkerCompleted;
            this.Close();
        }
    }
}
