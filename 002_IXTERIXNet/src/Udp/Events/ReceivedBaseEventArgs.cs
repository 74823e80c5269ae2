/*
 * Holds the sender endpoint and the decoded message header fields for receive events. The values
 * are copied into readonly fields, either from a received header or from another instance.
 */
using System;
using System.Net;

namespace IXTERIX.Net.Udp.Events
{
	public abstract class ReceivedBaseEventArgs : EventArgs
	{
		public readonly IPEndPoint RemoteEndPoint;
		public readonly Int16 Type;
		public readonly Int16 Flags;
		public readonly int Target;
		public readonly DateTime Timestamp;
		public readonly int Message;

		public ReceivedBaseEventArgs(IPEndPoint remoteEndPoint, MessageHeader header)
		{
			this.RemoteEndPoint = remoteEndPoint;
			this.Type = header.Type;
			this.Flags = header.Flags;
			this.Target = header.Target;
			this.Timestamp = header.Timestamp;
			this.Message = header.Message;
		}

		/// <summary>
		/// This lets a derived event-args type rewrap an existing instance without the original
		/// header.
		/// </summary>
		public ReceivedBaseEventArgs(ReceivedBaseEventArgs e)
		{
			this.RemoteEndPoint = e.RemoteEndPoint;
			this.Type = e.Type;
			this.Flags = e.Flags;
			this.Target = e.Target;
			this.Timestamp = e.Timestamp;
			this.Message = e.Message;
		}
	}
}
