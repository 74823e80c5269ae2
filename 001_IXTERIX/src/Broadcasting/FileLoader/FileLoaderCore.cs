/*
 * Shared base for both ends of the file loader channel, identified by the fixed RemotingId 13.
 * Received TCP text, file, zip and binary messages go to the matching abstract OnRemoteCommand
 * overload, which each end fills in. Errors, plain messages and UDP traffic are ignored.
 */
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Broadcasting.FileLoader
{
	public abstract class FileLoaderCore : IRemoting
	{
		private const int Id = 13;

		protected abstract void OnRemoteCommand(ReceivedBinaryEventArgs e);

		protected abstract void OnRemoteCommand(ReceivedTextEventArgs e);

		protected abstract void OnRemoteCommand(ReceivedFileEventArgs e);
		
		protected abstract void OnRemoteCommand(ReceivedZipEventArgs e);

		
		public int RemotingId
		{
			get
			{
				return Id;
			}
		}

		public void OnReceivedError(ReceivedErrorEventArgs e)
		{

		}

		public void OnReceivedFile(ReceivedFileEventArgs e)
		{
			OnRemoteCommand(e);
		}
		
		public void OnReceivedText(ReceivedTextEventArgs e)
		{
			OnRemoteCommand(e);
		}

		public void OnReceivedZip(ReceivedZipEventArgs e)
		{
			OnRemoteCommand(e);
		}

		public void OnReceivedMessage(ReceivedMessageEventArgs e)
		{

		}

		public void OnReceivedBinary(ReceivedBinaryEventArgs e)
		{
			OnRemoteCommand(e);
		}

		public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
		{


		}

		public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
		{

		}
	}
}
