/*
 * Receives length-prefixed frames over a UDP socket and hands each complete payload to a derived
 * class's OnReceived on a background worker. The constructor binds the socket and posts the first
 * asynchronous receive. ReceivedCallback appends each datagram to a shared stream, cuts out every
 * complete frame (magic, length, payload), queues it and re-posts the receive. Worker_DoWork
 * drains the queue, and Worker_RunWorkerCompleted restarts it while items remain. Send wraps
 * outgoing data in the same frame, and one lock serialises sending, receiving and Close.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.Net.Udp
{
	/// <summary>
	///  Base class ofc UdpClient.
	/// </summary>
    public abstract class UdpClientCore : IDisposable
    {
        /// <summary>
        /// Marker written as the first four bytes of every frame; a received frame without it
        /// closes the client.
        /// </summary>
        const int Magic = 0x4D494154;

        /// <summary>
        /// ReceivedCallback checks this against the total bytes buffered and against each frame's
        /// declared payload length, and exceeding either closes the client.
        /// </summary>
        private int _maxReceiveLength = int.MaxValue;
        /// <summary>
        /// Guards _socket and _received across Send, Close and the receive callback.
        /// </summary>
        private readonly object syncSocket = new object();
        private System.Net.Sockets.UdpClient _socket;
        private IPEndPoint _localEndPoint;
        /// <summary>
        /// Filled by the receive callback and drained by the worker thread; Enqueue and Dequeue
        /// lock on the queue itself.
        /// </summary>
        private Queue<ReceiveInfo> _queue = new Queue<ReceiveInfo>();
        private BackgroundWorker Worker = new BackgroundWorker();
        /// <summary>
        /// Holds bytes received but not yet cut into frames, and is replaced with a fresh stream
        /// after each frame is taken out.
        /// </summary>
        private MemoryStream _received;
        /// <summary>
        /// Frame header size: a four-byte magic followed by a four-byte payload length, both in
        /// BitConverter's native byte order.
        /// </summary>
        const int HeaderLength = 8;

        struct ReceiveInfo
        {
            public IPEndPoint RemoteEndPoint;
            public byte[] Data;

            public ReceiveInfo(IPEndPoint remoteEndPoint, byte[] data)
            {
                RemoteEndPoint = remoteEndPoint;
                Data = data;
            }
        }

        /// <summary>
        ///  They contain UdpClient objects.
        /// </summary>
        protected System.Net.Sockets.UdpClient Client
        {
            get { return _socket; }
        }

        public IPEndPoint LocalEndPoint
        {
            get { return _localEndPoint; }
        }

        /// <summary>
        /// Close sets _socket to null, so this also reports whether Close has run.
        /// </summary>
        public bool IsClosed { get { return _socket == null; } }

        /// <summary>
        /// You will get the maximum data that can be received.
        /// Default is Int32.MaxValue.  Set before communication starts.
        /// </summary>
        protected int MaxReceiveLenght
        {
            get { return this._maxReceiveLength; }
            set { this._maxReceiveLength = value; }
        }

        /// <summary>
        /// You will get the binary data received.
        /// </summary>
        protected MemoryStream Received
        {
            get { return _received; }
        }

        public UdpClientCore(IPEndPoint localEndPoint)
        {
            _socket = new System.Net.Sockets.UdpClient(localEndPoint);
            _localEndPoint = localEndPoint;

			_received = new MemoryStream();

		    Worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
		    Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

		    // Posting the first receive here starts the loop at once; each callback posts the next
		    // one.
		    _socket.BeginReceive(ReceivedCallback, null);
        }

        /// <summary>
        /// Connection with the target is disconnected.
        /// </summary>
        public void Close()
        {
            lock (syncSocket)
            {
                // Makes repeated Close calls do nothing. Close is also called from
                // ReceivedCallback while syncSocket is already held, which works because Monitor
                // locks are re-entrant.
                if (IsClosed) { return; }

				_socket.Close();
				_socket = null;

                if (_received != null)
                {
                    _received.Close();
                    _received = null;
                }
            }
        }

        /// <summary>
        /// Packs data to send.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>Packed data.</returns>
        protected static byte[] GenerateRowData(byte[] data)
        {
			// Builds the same layout Send writes, so a 20-byte payload becomes a 28-byte frame.
			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(BitConverter.GetBytes(UdpClientCore.Magic), 0, 4);
				ms.Write(BitConverter.GetBytes(data.Length), 0, 4);
				ms.Write(data, 0, data.Length);

				return ms.ToArray();
            }
        }

        /// <summary>
        /// Send data to the remote end.
        /// </summary>
        /// <param name="ep">Send destination endpoint information.</param>
        /// <param name="data">Send data.</param>
        protected virtual void Send(IPEndPoint ep, byte[] data)
        {
            if (IsClosed) { throw new ApplicationException("閉じています。"); }

            MemoryStream stream = new MemoryStream();

            stream.Write(BitConverter.GetBytes(UdpClientCore.Magic), 0, 4);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);

            byte[] packet = stream.ToArray();

            // Sending under syncSocket keeps it from interleaving with Close or the receive
            // callback.
            lock (syncSocket)
            {
                // 送信
                _socket.Send(packet, packet.Length, ep);
            }
        }

        /// <summary>
        /// Some data has been received. Analyze the received data and process it.
        /// </summary>
        /// <param name="ar">Result of the asynchronous receive.</param>
        ///
        private void ReceivedCallback(IAsyncResult ar)
        {
            // Starts empty so that a receive that throws leaves Length at zero and falls into the
            // re-post branch below.
            byte[] buf = new byte[0];
            IPEndPoint ep = null;

            // The lock is held to the end, so Close waits until this datagram has been handled.
            lock (syncSocket)
            {
                try
                {
					// After Close, EndReceive is skipped and the method returns without re-arming.
					if (_socket == null) { return; }

                    buf = this._socket.EndReceive(ar, ref ep);
                }
                catch
                { }

				// A failed receive or an empty datagram is skipped, and the next receive is posted.
				if (buf.Length == 0)
				{
					this._socket.BeginReceive(this.ReceivedCallback, null);
					return;
				}

				// Datagrams accumulate here, so a frame split across datagrams is joined, and one
				// datagram may carry several frames.
				this._received.Write(buf, 0, buf.Length);

                // The limit counts everything buffered, including partial frames still waiting for
                // more bytes.
                if (this._received.Length > this.MaxReceiveLenght)
                {
                    // Returning without BeginReceive ends the receive loop for good.
                    Close();
                    return;
                }

                // Each pass reads the header from the start of the buffer. For example, 30
                // buffered bytes with a declared length of 12 need 8+12=20, so 12 payload bytes
                // are taken and the remaining 10 start the next pass.
                while (this._received.Length >= HeaderLength)
                {
                    byte[] header = new byte[HeaderLength];

                    this._received.Seek(0, SeekOrigin.Begin);
                    this._received.Read(header, 0, HeaderLength);

                    if (BitConverter.ToInt32(header, 0) != UdpClientCore.Magic)
                    {
                        Close();
                        return;
                    }

                    // Read as a signed Int32, so a negative value can arrive and is rejected
                    // below.
                    int length = BitConverter.ToInt32(header, 4);

                    if (length < 0 || length > this.MaxReceiveLenght)
                    {
                        Close();
                        return;
                    }

                    // Position is 8 after the header read, so this asks whether the whole payload
                    // is buffered. With length 40 and 30 bytes buffered, 48 > 30 and the loop
                    // waits for more data.
                    if (this._received.Length >= length + this._received.Position)
                    {
                        byte[] data = new byte[length];
                        this._received.Read(data, 0, data.Length);

                        byte[] remainingData;

                        if (this._received.Length > this._received.Position)
                        {
                            remainingData = new byte[this._received.Length - this._received.Position];
                            this._received.Read(remainingData, 0, remainingData.Length);

                            this._received.Close();
                            // Leftover bytes start a new buffer, so the next pass finds the next
                            // header at offset zero.
                            this._received = new MemoryStream();
                            this._received.Write(remainingData, 0, remainingData.Length);
                        }
                        else
                        {
                            this._received.Close();
                            this._received = new MemoryStream();
                        }

                        lock (_queue)
                        {
                            // ep is the sender of the datagram that completed this frame, even if
                            // earlier bytes of the frame came in other datagrams.
                            _queue.Enqueue(new ReceiveInfo(ep, data));
                        }

                        try
                        {
                            // A running worker keeps dequeuing while Count is above zero, so it
                            // picks this item up; RunWorkerAsync would throw if called while the
                            // worker is busy.
                            if (!Worker.IsBusy) { Worker.RunWorkerAsync(); }
                        }
                        catch (Exception ex) {
                            try
                            {
                                // The wrapper is thrown only so it can be caught and logged, so a
                                // failure to start the worker does not stop the receive loop.
                                throw new Exceptions.SocketException(LogLevel.ERR, 4050, "UDP受信バッファ処理中にエラーが発生しました。", ep, ex, this._received);
                            }
                            catch (BaseException eex)
                            {
                                Log.WriteException(eex);
                            }
                        }
                    }
                    else
                    {
                        // Moves to the end so the next datagram is appended after the partial
                        // frame instead of overwriting it.
                        this._received.Seek(0, SeekOrigin.End);
                        break;
                    }
                }

                this._socket.BeginReceive(this.ReceivedCallback, null);
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReceiveInfo current = new ReceiveInfo();

            try
            {
                // Count is read without the lock. Only this worker dequeues, so an item counted
                // here is still present when it is dequeued.
                while (this._queue.Count > 0)
                {
                    lock (this._queue)
                    {
                        current = this._queue.Dequeue();
                    }

                    // Runs on the worker thread, not the socket callback thread, in the order
                    // frames were queued.
                    OnReceived(current.RemoteEndPoint, current.Data);
                }
            }
            catch (Exception ex)
            {
                // A throwing handler ends this drain; the items left behind wait for the completed
                // handler to restart the worker.
                try
                {
                    throw new Exceptions.SocketException(LogLevel.ERR, 4051, "UDP受信処理中にエラーが発生しました。", current.RemoteEndPoint, ex, current.Data);
                }
                catch (BaseException eex)
                {
                    Log.WriteException(eex);
                }
            }

            return;
        }


        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Covers items queued after the drain loop exited but while IsBusy was still true,
                // when the receive callback skipped starting the worker.
                if (this._queue.Count > 0 && !Worker.IsBusy)
                {
                    Worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new Exceptions.SocketException(LogLevel.WARN, 4052, "UDP受信完了中にエラーが発生しました。", null, ex);
                }
                catch (BaseException eex)
                {
                    Log.WriteException(eex);
                }
            }
        }

        protected abstract void OnReceived(IPEndPoint remoteEndPoint, byte[] data);

        public virtual void Dispose()
        {
            Close();
        }
    }
}
