using System.Net;

namespace IXTERIX.Net.Udp.Events
{
	/// <summary>
	/// Represents event of receive of a message.
	/// </summary>
	/// <remarks>Message contents can be analyzed by clients of all applications by executing "SocketMessageGetMessageClient.WaitMessage" and "SocketMessageGetMessageAim.WaitMessageAim".</remarks>
	///
	public class UdpReceivedMessageEventArgs : ReceivedBaseEventArgs
	{
		/// <summary>
		/// Initializes new instance of UdpReceivedMessageEventArgs.
		/// </summary>
		/// <param name="remoteEndPoint">IPEndPoint representing sender.</param>
		/// <param name="header">Received message header.</param>
		public UdpReceivedMessageEventArgs(IPEndPoint remoteEndPoint, MessageHeader header)
			: base(remoteEndPoint, header)
		{
		}
	}
}
