/*
 * Declares the UDP delegates. The binary and message delegates use UDP-specific args, while the
 * data delegate reuses the TCP ReceivedBinaryEventArgs.
 */
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Net.Udp
{
    public delegate void ReceivedBinaryEventHandler(object sender, UdpReceivedBinaryEventArgs e);

    public delegate void ReceivedDataEventHandler(object sender, ReceivedBinaryEventArgs e);

    public delegate void ReceivedMessageEventHandler(object sender, UdpReceivedMessageEventArgs e);
}
