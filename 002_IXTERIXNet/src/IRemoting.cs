/*
 * Callbacks that an object exposes under an integer id, for receiving decoded TCP messages,
 * binaries, texts, files, zips and errors, and UDP messages and binaries. The client form adds
 * connect and disconnect notices and a Release call that takes an IRemotingClientHost.
 */
using System;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Net
{
    public interface IRemoting
    {
        int RemotingId { get; }
        void OnReceivedMessage(ReceivedMessageEventArgs e);
        void OnReceivedBinary(ReceivedBinaryEventArgs e);//byte[] dataを得る
        void OnReceivedText(ReceivedTextEventArgs e);
        void OnReceivedFile(ReceivedFileEventArgs e);
        void OnReceivedZip(ReceivedZipEventArgs e);
        void OnReceivedError(ReceivedErrorEventArgs e);
        void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e);
        void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e);//byte[] dataを得る

    }

    public interface IRemotingClient : IRemoting
    {
        void Release(IRemotingClientHost remotingHost);
        void OnConnected(EventArgs e);
        void OnDisconnected(EventArgs e);
    }
}
