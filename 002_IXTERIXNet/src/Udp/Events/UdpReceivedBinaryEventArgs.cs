using System.Net;

namespace IXTERIX.Net.Udp.Events
{
	/// <summary>
	/// Represents event of receive of binary data.
	/// </summary>
	/// <remarks>Data contents can be analyzed by the ReceivedBinary method and ReceivedBinaryEventArgs class.</remarks>
	///
	public class UdpReceivedBinaryEventArgs : ReceivedBaseEventArgs
	{
		/// <summary>
		/// Received data.
		/// </summary>
		public readonly byte[] Data;

		/// <summary>
		/// Initializes new instance of ReceivedBinaryEventArgs.
		/// </summary>
		/// <param name="remoteEndPoint">IPEndPoint representing sender.</param>
		/// <param name="header">Received message header.</param>
		/// <param name="data">Received data.</param>
		public UdpReceivedBinaryEventArgs(IPEndPoint remoteEndPoint, MessageHeader header, byte[] data)
			: base(remoteEndPoint, header)
		{
			// Stored by reference, not copied, so every handler sees the same array. It holds the
			// bytes after the 20-byte header and may be empty.
			this.Data = data;
		}
	}
}
