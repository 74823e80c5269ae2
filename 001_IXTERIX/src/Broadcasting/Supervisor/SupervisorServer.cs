/*
 * Server side of the supervisor, with remoting id 0. Over UDP it answers host requests with a Host
 * message and echo requests with Echo, sending each back to the sender's endpoint through the host
 * set by Release. Over TCP it answers echo requests and clock sync requests, replying through the
 * requesting client. The sync reply is the server's local DateTime.Now ticks as eight bytes, which
 * SupervisorClient reads back to calibrate its clock. Version text from clients is logged, and all
 * other events are ignored.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Broadcasting.Supervisor
{
    /// <summary>
    /// 放送プログラムの監視役（RemotingId 0）。UDPのホスト要求に応答してサーバーの所在を知らせ、
    /// エコー要求・時刻同期要求に応答し、クライアントのバージョン報告を記録します。
    /// </summary>
    public class SupervisorServer : IRemotingServer
    {
        private const int Id = 0;
        private IRemotingServerHost _host;

        public int RemotingId
        {
            get { return Id; }
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            _host = remotingHost;
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }

        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
        {
            // Codes other than these two get no reply.
            switch ((MessageCode)e.Message)
            {
                case MessageCode.HostRequest:
                    // UDP replies go through _host, so Release must run before any datagram
                    // arrives. TCP replies use e.Client instead.
                    _host.UdpSendMessage(this, e.RemoteEndPoint, (int)MessageCode.Host);
                    break;
                case MessageCode.EchoRequest:
                    _host.UdpSendMessage(this, e.RemoteEndPoint, (int)MessageCode.Echo);
                    break;
            }
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            switch ((MessageCode)e.Message)
            {
                case MessageCode.EchoRequest:
                    e.Client.SendMessage(Id, (int)MessageCode.Echo);
                    break;
                // The ticks are local time, not UTC, written by BitConverter as 8 bytes in this
                // machine's byte order.
                case MessageCode.ClientSyncRequest:
                    // 時刻同期：サーバーの現在時刻（Ticks）を返す
                    e.Client.SendBinary(Id, (int)MessageCode.ClientSync, BitConverter.GetBytes(DateTime.Now.Ticks));
                    break;
            }
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
            if ((MessageCode)e.Message == MessageCode.ReportVersion)
            {
                // All text parts are joined with spaces into one version field, so a report sent
                // as several texts is logged as a single entry.
                Log.WriteEntry("SupervisorServer.ReportVersion", "クライアントのバージョン報告を受けました。",
                    new Dictionary<string, string> { { "version", string.Join(" ", e.Texts) } });
            }
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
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

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
        {
        }
    }
}
