using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using IXTERIX.Logs;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Net.Udp
{
	/// <summary>
	///  UdpCliient object.
	/// </summary>
	///
	public class UdpClient : IXTERIX.Net.Udp.UdpClientCore
	{
		/// <summary>
		/// Written as a 16-bit value in the first two bytes of each payload header; OnReceived
		/// casts those two bytes back to this type.
		/// </summary>
		public enum DataType : short
		{
			/// <summary>
			/// None and Binary share the value 0, so on the wire they are the same type and both
			/// reach the default branch of Proc.
			/// </summary>
			None,
			/// <summary>
			/// Binary.
			/// </summary>
			Binary = 0,
			/// <summary>
			/// Text.
			/// </summary>
			Text = 1,
			/// <summary>
			/// File.
			/// </summary>
			File = 2,
			/// <summary>
			/// Zip file.
			/// </summary>
			Zip = 3,
			/// <summary>
			/// Zip file sending request to server.
			/// </summary>
			TransferServerCommand = 4,
			/// <summary>
			/// Command code sent to zip file receive server.
			/// </summary>
			TransferCommand = 5,
			/// <summary>
			/// Error code sent in response to received zip file.
			/// </summary>
			Error = 6,
			/// <summary>
			/// Message.
			/// </summary>
			Message = 7,
		}

		/// <summary>
		/// Command code sent to zip file receive server.
		/// </summary>
		public enum TransferCommandMessage : int
		{
			None,
			/// <summary>
			/// 圧縮して送信してください。
			/// </summary>
			Compress = 1,
			/// <summary>
			/// 暗号化して送信してください。
			/// </summary>
			EncryptReqest = 2,
			/// <summary>
			/// 暗号化して送信しています。
			/// </summary>
			Encrypt = 3,
			/// <summary>
			/// 暗号化を中止してください。
			/// </summary>
			EncryptCancel = 4,
		}

		/// <summary>
		/// Values combine bitwise. The senders in this class always write 0 into the flags field.
		/// </summary>
		[Flags]
		public enum TransferFlags : short
		{
			None = 0,
			/// <summary>
			/// 圧縮
			/// </summary>
			IsCompressed = 1,
			/// <summary>
			/// 暗号化
			/// </summary>
			IsEncrypted = 2,
			/// <summary>
			/// 全設定
			/// </summary>
			All = 3,
			/// <summary>
			/// 圧縮禁止
			/// </summary>
			DontCompress = 2
		}

		static readonly byte[] EmptyData = new byte[0];
		static readonly byte[] NullCharBytes = new byte[1];

		public UdpClient(IPEndPoint localEndPoint)
			: base(localEndPoint)
		{

		}

		/// <summary>
		/// Generate the data to send.
		/// </summary>
		/// <param name="type">Send data type.</param>
		/// <param name="target">send destination (destination : AIM)</param>
		/// <param name="message">Message.</param>
		/// <param name="data">Send data.</param>
		/// <returns>Generated data.</returns>
		///
		public static byte[] GenerateData(UdpClient.DataType type, int target, int message, byte[] data)
		{
			// Payload header layout is type(2), flags(2), target(4), ticks(8), message(4), 20
			// bytes in all. That matches the 20-byte minimum in OnReceived. BitConverter uses the
			// machine's byte order.
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(BitConverter.GetBytes((short)type), 0, 2);
				stream.Write(BitConverter.GetBytes((short)0), 0, 2);
				stream.Write(BitConverter.GetBytes(target), 0, 4);
				// Local-time ticks. The receiver rebuilds them with DateTime.Kind Unspecified.
				stream.Write(BitConverter.GetBytes(DateTime.Now.Ticks), 0, 8);
				stream.Write(BitConverter.GetBytes(message), 0, 4);

				// data must not be null; reading Length on null throws. Pass EmptyData for a
				// header-only message.
				if (data.Length > 0)
				{
					stream.Write(data, 0, data.Length);
				}

				// Adds the magic and a length prefix around the 20-byte header plus payload.
				return GenerateRowData(stream.ToArray());
			}
		}

		/// <summary>
		/// Generate the data to send.
		/// </summary>
		/// <param name="target">send destination (destination : AIM)</param>
		/// <param name="message">Message.</param>
		/// <returns>Generated data.</returns>
		/// <remarks>Message contents can be analyzed by clients of all applications by executing "SocketMessageGetMessageClient.WaitMessage" and "SocketMessageGetMessageAim.WaitMessageAim".</remarks>
		public static byte[] GenerateMessage(int target, int message)
		{
			return UdpClient.GenerateData(UdpClient.DataType.Message, target, message, UdpClient.EmptyData);
		}

		/// <summary>
		/// Send the data.
		/// </summary>
		/// <param name="ep">Send destination endpoint information.</param>
		/// <param name="type">Send data type.</param>
		/// <param name="target">send destination (destination : AIM)</param>
		/// <param name="message">Message.</param>
		/// <param name="data">Send data.</param>
		///
		private void SendData(IPEndPoint ep, DataType type, int target, int message, byte[] data)
		{
			// Same layout as GenerateData, but the magic and length prefix are added by base.Send
			// instead.
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(BitConverter.GetBytes((short)type), 0, 2);
				stream.Write(BitConverter.GetBytes((short)0), 0, 2);
				stream.Write(BitConverter.GetBytes(target), 0, 4);
				stream.Write(BitConverter.GetBytes(DateTime.Now.Ticks), 0, 8);
				stream.Write(BitConverter.GetBytes(message), 0, 4);

				if (data.Length > 0)
				{
					stream.Write(data, 0, data.Length);
				}

				base.Send(ep, stream.ToArray());
			}
		}

		/// <summary>
		/// Send the message.
		/// </summary>
		/// <param name="ep">Send destination endpoint information.</param>
		/// <param name="target">send destination (destination : AIM)</param>
		/// <param name="message">Message.</param>
		/// <remarks>Message contents can be analyzed by clients of all applications by executing "SocketMessageGetMessageClient.WaitMessage" and "SocketMessageGetMessageAim.WaitMessageAim".</remarks>
		///
		public void SendMessage(IPEndPoint ep, int target, int message)
		{
			SendData(ep, DataType.Message, target, message, EmptyData);
		}

		/// <summary>
		/// Send the byte array.
		/// </summary>
		/// <param name="ep">Send destination endpoint information.</param>
		/// <param name="target">send destination (destination : AIM)</param>
		/// <param name="message">Message.</param>
		/// <param name="data">Data.</param>
		/// <remarks>Data contents can be analyzed by the ReceivedBinary method and ReceivedBinaryEventArgs class.</remarks>
		///
		public void SendBinary(IPEndPoint ep, int target, int message, byte[] data)
		{
			// DataType.None is 0, which Proc sends to its default branch, so the receiver raises
			// ReceivedBinary.
			SendData(ep, DataType.None, target, message, data);
		}

		/// <summary>
		/// Notified that a message was received.
		/// </summary>
		/// <remarks>If ReceivedMessage is not handled, nothing happens.</remarks>
		///
		public event ReceivedMessageEventHandler ReceivedMessage;
		/// <summary>
		/// Raised from the background worker, not from the thread that received or sent.
		/// </summary>
		protected virtual void OnReceivedMessage(UdpReceivedMessageEventArgs e)
		{
			if (ReceivedMessage != null) { ReceivedMessage(this, e); }
		}

		public event ReceivedBinaryEventHandler ReceivedBinary;
		protected virtual void OnReceivedBinary(UdpReceivedBinaryEventArgs e)
		{
			if (ReceivedBinary != null) { ReceivedBinary(this, e); }
		}

		/// <summary>
		/// Reads the header of the received data and dispatches it.
		/// </summary>
		/// <param name="remoteEndPoint">Sender endpoint.</param>
		/// <param name="buf">Received data.</param>
		///
		protected sealed override void OnReceived(IPEndPoint remoteEndPoint, byte[] buf)
		{
			// Frames shorter than the 20-byte payload header are dropped without an event.
			if (buf == null || buf.Length < 20)
			{
				return;
			}

			MessageHeader header = new MessageHeader();

			header.Type = BitConverter.ToInt16(buf, 0);
			header.Flags = BitConverter.ToInt16(buf, 2);
			header.Target = BitConverter.ToInt32(buf, 4);
			header.Timestamp = new DateTime(BitConverter.ToInt64(buf, 8));
			header.Message = BitConverter.ToInt32(buf, 16);

			// A frame of exactly 20 bytes yields an empty, non-null array.
			byte[] tmp = new byte[buf.Length - 20];

			Array.Copy(buf, 20, tmp, 0, tmp.Length);

			Proc(remoteEndPoint, header, tmp);
		}

		private void Proc(IPEndPoint remoteEndPoint, MessageHeader header, byte[] data)
		{
			// Any type value not listed here, including unknown ones, is raised as binary.
			switch ((DataType)header.Type)
			{
				case DataType.Message:
					{
						OnReceivedMessage(new UdpReceivedMessageEventArgs(remoteEndPoint, header));
					}
					break;
				// These types are received but deliberately not passed to any handler.
				case DataType.Text:
				case DataType.File:
				case DataType.Zip:
				case DataType.TransferServerCommand:
				case DataType.TransferCommand:
				case DataType.Error:
					// データを受け渡す事は可能だが、認識させる予定がないので受け渡さない
					break;
				default:
					OnReceivedBinary(new UdpReceivedBinaryEventArgs(remoteEndPoint, header, data));
					break;
			}
		}
	}
}
