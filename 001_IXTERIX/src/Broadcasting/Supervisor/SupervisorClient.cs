/*
 * Client side of the supervisor channel, with remoting id 0. On connect it sends the entry
 * assembly's full name as its version and then asks for a clock sync. The server's binary reply is
 * read as a tick count from its first eight bytes and passed to ClockControlForCalibration.
 * Release must have supplied the host before OnConnected runs, since both sends go through it.
 */
using System;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.Timers;

namespace IXTERIX.Broadcasting.Supervisor
{
    /// <summary>
    /// 監視役のクライアント側。接続するとバージョンを報告して時刻同期を要求し、
    /// サーバーの時刻で ClockControlForCalibration を合わせます。
    /// </summary>
    public class SupervisorClient : IRemotingClient
    {
        private const int Id = 0;
        private IRemotingClientHost _host;

        /// <summary>
        /// サーバーの時刻に合わせるクロック
        /// </summary>
        public ClockSource ClockControlForCalibration { get; set; }

        public int RemotingId
        {
            get { return Id; }
        }

        public void Release(IRemotingClientHost remotingHost)
        {
            _host = remotingHost;
        }

        public void OnConnected(EventArgs e)
        {
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when called from unmanaged code. In
            // that case no version is sent, but the sync request still is.
            if (entry != null)
            {
                _host.SendText(this, (int)MessageCode.ReportVersion, entry.GetName().ToString());
            }
            _host.SendMessage(this, (int)MessageCode.ClientSyncRequest);
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            // Shorter payloads are ignored, so ToInt64 always has eight bytes to read. The ticks
            // are decoded in this machine's byte order, as BitConverter wrote them on the server.
            if ((MessageCode)e.Message == MessageCode.ClientSync && e.Data != null && e.Data.Length >= 8)
            {
                // With no clock assigned, the reply is dropped.
                ClockControlForCalibration?.Calibration(BitConverter.ToInt64(e.Data, 0));
            }
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
        }

        public void OnReceivedFile(ReceivedFileEventArgs e)
        {
        }

        public void OnReceivedZip(ReceivedZipEventArgs e)
        {
        }

        public void OnReceivedError(ReceivedErrorEventArgs e)
        {
        }

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
        {
        }
    }
}
