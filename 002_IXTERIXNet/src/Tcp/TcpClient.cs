/*
 * Sends and receives framed messages over TcpClientCore. Each public send method builds a payload,
 * and SendData may compress it and then encrypt it before prepending a 20-byte header and calling
 * Send. Incoming buffers pass through OnReceived, which parses the header and decrypts then
 * decompresses the payload; Proc then raises the matching event or runs the handshake. Compression
 * and encryption take effect only after the TransferServerCommand/TransferCommand exchange started
 * by RequestSupport. That exchange records the options in _remoteFlags and shares one Rijndael key
 * wrapped with RSA.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using IXTERIX.Exceptions;
using IXTERIX.Net.Tcp.Events;
using CompressionLevel = Ionic.Zlib.CompressionLevel;

// ReSharper disable once CheckNamespace
namespace IXTERIX.Net.Tcp
{
	public class TcpClient : TcpClientCore
	{
		/// <summary>
		/// Stored in the header's first two bytes and used to pick the branch in Proc. None and
		/// Binary are both 0, so either one reaches the default branch and raises ReceivedBinary.
		/// </summary>
		public enum DataType : short
		{
			None = 0,
			Binary = 0,
			Text = 1,
			File = 2,
			Zip = 3,
			TransferServerCommand = 4,
			TransferCommand = 5,
			Error = 6,
			Message = 7,
		}

		/// <summary>
		/// Bits in the header's second field. SendData keeps only the bits the peer has agreed to,
		/// and OnReceived undoes the steps in reverse order.
		/// </summary>
		[Flags]
		public enum TransferFlags : short
		{
			None = 0,
			IsCompressed = 1,
			IsEncrypted = 2,
			All = 3,
			DontCompress = 2,
		}

		/// <summary>
		/// Carried in the header's message field of TransferServerCommand and TransferCommand
		/// packets, where Proc uses it to run the compression and key handshake.
		/// </summary>
		public enum TransferCommandMessage : int
		{
			None = 0,
			/// <summary>
			/// 圧縮
			/// </summary>
			Compress = 1,
			/// <summary>
			/// 暗号化要求
			/// </summary>
			EncryptReqest = 2,
			/// <summary>
			/// 暗号化
			/// </summary>
			Encrypt = 3,
			/// <summary>
			/// 暗号化キャンセル
			/// </summary>
			EncryptCancel = 4,
		}

		/// <summary>
		/// Used both when writing and when reading zip entry names, so the two ends decode
		/// non-ASCII file names the same way.
		/// </summary>
		public static readonly Encoding ZIP_FILENAME_ENCODING = Encoding.UTF8;


		/// <summary>
		/// True on the side that has sent its Rijndael key under the peer's RSA key and is waiting
		/// for Encrypt or EncryptCancel. An Encrypt that arrives while this is false is ignored.
		/// </summary>
		private bool _isRijndaelPending;

		/// <summary>
		/// Holds the options the peer has agreed to. It starts at None, so every send goes out
		/// plain until the handshake sets IsCompressed or IsEncrypted.
		/// </summary>
		private TransferFlags _remoteFlags;
		private bool _supportCompression;
		private bool _supportEncryption;

		public readonly Dictionary<string, object> UserData = new Dictionary<string, object>();


		private Encoding _encoding = Encoding.UTF8;
		private readonly byte[] EmptyData = new byte[0];
		private readonly byte[] NullCharBytes = new byte[1];
		/// <summary>
		/// A fresh key pair is made for each instance. Only its public part is sent, by
		/// RequestSupport, and the private part unwraps the peer's Rijndael key.
		/// </summary>
		private RSACryptoServiceProvider _localRsa = new RSACryptoServiceProvider();
		/// <summary>
		/// Its random key and IV encrypt every payload. The side that answers an encryption request
		/// keeps its own, and the requesting side replaces its own with the received ones, so both
		/// ends share one key.
		/// </summary>
		private RijndaelManaged _rijndael = new RijndaelManaged();

		public TcpClient()
		{
		}

		public TcpClient(Socket soc)
			: base(soc)
		{
		}

		/// <summary>
		/// Used for text, file names and the RSA key XML. Both ends must use the same encoding,
		/// because the encoding is not sent. Error prefixes always use ASCII.
		/// </summary>
		protected Encoding Encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

		/// <summary>
		/// Read when RequestSupport runs and when a peer's Compress request arrives, so set it
		/// before either happens.
		/// </summary>
		public bool SupportCompression
		{
			get { return _supportCompression; }
			set { _supportCompression = value; }
		}

		public bool SupportEncryption
		{
			get { return _supportEncryption; }
			set { _supportEncryption = value; }
		}

		/// <summary>
		/// Starts the handshake from this side by sending a Compress request and an EncryptReqest
		/// that carries the RSA public key as XML. Replies arrive later through Proc, and until
		/// then every send goes uncompressed and unencrypted.
		/// </summary>
		public void RequestSupport()
		{
			if (_supportCompression)
				SendData(DataType.TransferServerCommand, TransferFlags.None, 0
					, (int)TransferCommandMessage.Compress
					, EmptyData);

			if (_supportEncryption)
				SendData(DataType.TransferServerCommand, TransferFlags.None, 0
					, (int)TransferCommandMessage.EncryptReqest
					, Encoding.GetBytes(_localRsa.ToXmlString(false)));
		}

		private void SendData(DataType type, TransferFlags flags, int target, int message, byte[] data)
		{
			// Drops any requested option the peer hasn't agreed to, so callers can always ask for
			// All.
			flags &= _remoteFlags;
			if ((flags & TransferFlags.IsCompressed) == TransferFlags.IsCompressed)
			{
				byte[] wk = Compress(data);
				// The compressed bytes are kept only if they are smaller. Gzip adds header and
				// trailer bytes, so a 100-byte payload that grows to 120 is sent raw; only the
				// compression bit is cleared and encryption is kept.
				if (wk.Length < data.Length)
				{
					data = wk;
				}
				else
				{
					flags &= TransferFlags.IsEncrypted;
				}
			}

			// Encryption runs after compression because ciphertext doesn't compress, and
			// OnReceived undoes the two steps in the opposite order.
			if ((flags & TransferFlags.IsEncrypted) == TransferFlags.IsEncrypted)
				data = Encrypt(data);

			using (var ms = new MemoryStream())
			{
				// The header is 20 bytes in machine byte order: type 2, flags actually applied 2,
				// target 4, local-time ticks 8, message 4. OnReceived reads the same offsets.
				ms.Write(BitConverter.GetBytes((short)type), 0, 2);
				ms.Write(BitConverter.GetBytes((short)flags), 0, 2);
				ms.Write(BitConverter.GetBytes(target), 0, 4);
				ms.Write(BitConverter.GetBytes(DateTime.Now.Ticks), 0, 8);
				ms.Write(BitConverter.GetBytes(message), 0, 4);
				if (data.Length != 0)
					ms.Write(data, 0, data.Length);

				Send(ms.ToArray());

				ms.Dispose();
			}
		}

		public void SendMessage(int target,int message)
		{
			SendData(DataType.Message, TransferFlags.None, target, message, EmptyData);
		}

		public void SendBinary(int target, int message, byte[] data)
		{
			SendBinary(target, message, data, false);
		}

		/// <summary>
		/// Sent as DataType.None, which the receiver handles in its default branch. Without
		/// compress, only the encryption bit is requested.
		/// </summary>
		public void SendBinary(int target, int message, byte[] data,bool compress)
		{
			TransferFlags flags = TransferFlags.All;
			if (!compress)
				flags = TransferFlags.IsEncrypted;

			SendData(DataType.None, flags, target, message, data);
		}

		public void SendText(int target, int message, string text)
		{
			TransferFlags flags = TransferFlags.All;
			byte[] data = Encoding.GetBytes(text);
			// Compression isn't requested below 512 bytes. For example, "hello" is 5 bytes and is
			// sent encrypted only, and only if encryption was agreed.
			if (data.Length < 512)
				flags &= ~TransferFlags.IsCompressed;

			SendData(DataType.Text, flags, target, message, data);
		}
		public void SendText(int target, int message, string[] texts)
		{
			TransferFlags flags = TransferFlags.All;
			// The receiver splits every text payload on NUL. An entry that itself contains '\0'
			// therefore arrives as several strings, and the single-string overload also reaches
			// handlers as an array.
			byte[] data = Encoding.GetBytes(string.Join("\0", texts));
			if (data.Length < 512)
				flags &= ~TransferFlags.IsCompressed;

			SendData(DataType.Text, flags, target, message, data);
		}
		public void SendFile(int target,int message,string fileInfo,byte[] data,bool canCompress)
		{
			TransferFlags flags = TransferFlags.All;

			if (!canCompress)
				flags &= ~TransferFlags.IsCompressed;

			// The payload is the encoded fileInfo, one zero byte, then the file bytes. The
			// receiver splits at the first zero byte, so fileInfo must encode without one.
			using (var ms = new MemoryStream())
			{
				var wkBytes = Encoding.GetBytes(fileInfo);
				ms.Write(wkBytes, 0, wkBytes.Length);
				ms.WriteByte(0x00);
				ms.Write(data, 0, data.Length);

				SendData(DataType.File, flags, target, message, ms.ToArray());
			}
		}
		public void SendFile(int target,int message,string fileInfo,string file)
		{
			bool canCompress = false;
			// Only the listed text-like and bitmap extensions ask for compression. A file without
			// an extension gives "" and is sent uncompressed.
			string ext = Path.GetExtension(file).ToLower();
			switch(ext)
			{
			case ".setting":
			case ".config":
			case ".xml":
			case ".xaml":
			case ".txt":
			case ".csv":
			case ".tsv":
			case ".log":
			case ".bmp":
				canCompress = true;
				break;
			default:
				canCompress = false;
				break;
			}

			SendFile(target, message, fileInfo, File.ReadAllBytes(file), canCompress);
		}

		public void SendZip(int target,int message,string fileInfo,string folder)
		{
			SendZip(target, message, fileInfo, folder, CompressionLevel.Default);
		}

		/// <summary>
		/// Uses the same layout as a file payload, with the archive after the zero byte. Only
		/// encryption is requested, since the archive is already compressed.
		/// </summary>
		public void SendZip(int target,int message,string fileInfo, string folder, CompressionLevel compressionLevel)
		{
			var wkBytes = Encoding.GetBytes(fileInfo);

			using (var ms = new MemoryStream())
			{
				ms.Write(wkBytes, 0, wkBytes.Length);
				ms.WriteByte(0x00);

				using (var zip = new ZipFile())
				{
					zip.CompressionLevel = compressionLevel;
					// Entry names that the default zip encoding can't hold are written in UTF-8.
					zip.AlternateEncoding = ZIP_FILENAME_ENCODING;
					zip.AlternateEncodingUsage = ZipOption.AsNecessary;
					zip.AddDirectory(folder);

					using (var mswk = new MemoryStream())
					{
						zip.Save(mswk);
						mswk.Position = 0;
						mswk.CopyTo(ms);
					}
				}

				SendData(DataType.Zip, TransferFlags.IsEncrypted, target, message, ms.ToArray());
			}
		}
		public void SendZip(int target,int message,string fileInfo, string root, List<string> fileList)
		{
			SendZip(target, message, fileInfo, root, fileList, CompressionLevel.Default);
		}
		/// <summary>
		/// Puts only the listed files under root into the archive and keeps their folder layout
		/// relative to root.
		/// </summary>
		public void SendZip(int target,int message,string fileInfo, string root, List<string> fileList, CompressionLevel compressionLevel)
		{
			var wkBytes = Encoding.GetBytes(fileInfo);
			// Makes the prefix test and the Substring below cut at a folder boundary.
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			using (var ms = new MemoryStream())
			{
				ms.Write(wkBytes, 0, wkBytes.Length);
				ms.WriteByte(0x00);

				using (var zip = new ZipFile())
				{
					zip.CompressionLevel = compressionLevel;
					zip.AlternateEncoding = ZIP_FILENAME_ENCODING;
					zip.AlternateEncodingUsage = ZipOption.AsNecessary;

					foreach (string file in fileList)
					{
						if (file.StartsWith(root))
						{
							// For root C:\data\ and file C:\data\a\b.txt, "C:\data\a\" minus 8
							// characters gives "a\". A file directly in root gives "" and lands at
							// the archive's top level.
							var subfolder = (Path.GetDirectoryName(file) + @"\").Substring(root.Length);
							zip.AddFile(file, subfolder);
						}
					}

					using (var mswk = new MemoryStream())
					{
						zip.Save(mswk);
						mswk.Position = 0;
						mswk.CopyTo(ms);
						mswk.Dispose();
					}
					zip.Dispose();
				}

				SendData(DataType.Zip, TransferFlags.IsEncrypted, target, message, ms.ToArray());
				ms.Dispose();
			}
		}

		/// <summary>
		/// The payload is a three-byte ASCII prefix followed by the exception serialized with
		/// BinaryFormatter. All options are requested, and each is applied only if agreed and, for
		/// compression, only if it shrinks the data.
		/// </summary>
		public void SendError(int target, int message, string errorPrefix, BaseException ex)
		{
			var flags = TransferFlags.All;

			byte[] data = Encoding.ASCII.GetBytes(errorPrefix);
			// Cuts or zero-pads the prefix to exactly three bytes. "AB" becomes 'A','B',0 and the
			// receiver trims it back to "AB", while "ABCD" arrives as "ABC".
			Array.Resize(ref data, 3);
			using (var ms = new MemoryStream())
			{
				ms.Write(data, 0, 3);
				var bf = new BinaryFormatter();

				bf.Serialize(ms, ex);

				SendData(DataType.Error, flags, target, message, ms.ToArray());
			}
		}


		public event ReceivedMessageEventHandler ReceivedMessage;

		/// <summary>
		/// Raises the event only when a handler is attached. Subclasses can override these methods
		/// to act before the event or instead of it.
		/// </summary>
		protected virtual void OnReceivedMessage(ReceivedMessageEventArgs e)
		{
			if (ReceivedMessage != null)
				ReceivedMessage(this, e);
		}

		public event ReceivedBinaryEventHandler ReceivedBinary;
		protected virtual void OnReceivedBinary(ReceivedBinaryEventArgs e)
		{
			if (ReceivedBinary != null)
				ReceivedBinary(this, e);
		}

		public event ReceivedTextEventHandler ReceivedText;
		protected virtual void OnReceivedText(ReceivedTextEventArgs e)
		{
			if (ReceivedText != null)
				ReceivedText(this, e);
		}

		public event ReceivedFileEventHandler ReceivedFile;
		protected virtual void OnReceivedFile(ReceivedFileEventArgs e)
		{
			if (ReceivedFile != null)
				ReceivedFile(this, e);
		}

		public event ReceivedZipEventHandler ReceivedZip;
		protected virtual void OnReceivedZip(ReceivedZipEventArgs e)
		{
			if (ReceivedZip != null)
				ReceivedZip(this, e);
		}

		public event ReceivedErrorEventHandler ReceivedError;
		protected virtual void OnReceivedError(ReceivedErrorEventArgs e)
		{
			if (ReceivedError != null)
				ReceivedError(this, e);
		}

		/// <summary>
		/// Treats buf as one whole message, a 20-byte header followed by the payload. A buffer
		/// shorter than 20 bytes throws before any handler runs.
		/// </summary>
		protected sealed override void OnReceived(byte[] buf)
		{
			MessageHeader header = default(MessageHeader);

			header.Type = BitConverter.ToInt16(buf, 0);
			header.Flags = BitConverter.ToInt16(buf, 2);
			header.Target = BitConverter.ToInt32(buf, 4);
			header.Timestamp = new DateTime(BitConverter.ToInt64(buf, 8));
			header.Message = BitConverter.ToInt32(buf, 16);

			byte[] data = new byte[buf.Length - 20];
			Array.Copy(buf, 20, data, 0, data.Length);

			// Follows the flag bits in this header rather than local settings, so each step runs
			// only if the sender applied it.
			if ((header.Flags & (short)TransferFlags.IsEncrypted) == (short)TransferFlags.IsEncrypted)
				data = Decrypt(data);

			if ((header.Flags & (short)TransferFlags.IsCompressed) == (short)TransferFlags.IsCompressed)
				data = DeCompress(data);

			Proc(header, data);
		}

		/// <summary>
		/// Routes a decoded payload by type. User types raise events, while the two command types
		/// change _remoteFlags, _isRijndaelPending and the Rijndael key.
		/// </summary>
		private void Proc(MessageHeader header,byte[] data)
		{
			switch (header.Type)
			{
			case (short)DataType.Message:
				OnReceivedMessage(new ReceivedMessageEventArgs(this, header));
				break;
			case (short)DataType.Text:
				var wkBytes = Encoding.GetString(data).Split('\0');

				OnReceivedText(new ReceivedTextEventArgs(this, header, wkBytes));
				break;
			case (short)DataType.File:
			case (short)DataType.Zip:
				// A payload with no zero byte raises no event.
				int filepos = GetNullStringPos(data, 0);

				string filename = null;
				byte[] filedata = null;

				if (filepos >= 0)
				{
					filename = Encoding.GetString(data, 0, filepos);
					filepos++;
					filedata = new byte[data.Length - filepos];
					Array.ConstrainedCopy(data, filepos, filedata, 0, filedata.Length);

					if (header.Type == (short)DataType.File)
					{
						OnReceivedFile(new ReceivedFileEventArgs(this, header, filename, filedata));
					}
					else if (filedata.Length == 0)
					{
						// An empty archive payload still gives handlers a ZipFile, just an empty
						// one.
						using (ZipFile zip = new ZipFile())
							OnReceivedZip(new ReceivedZipEventArgs(this, header, filename, zip));
					}
					else
					{
						using (var ms = new MemoryStream(filedata))
						{
							ReadOptions readOptions = new ReadOptions();
							readOptions.Encoding = ZIP_FILENAME_ENCODING;

							// The ZipFile is disposed as soon as the handler returns, so handlers
							// must read its entries synchronously.
							using (ZipFile zip = ZipFile.Read(ms, readOptions))
								OnReceivedZip(new ReceivedZipEventArgs(this, header, filename, zip));
						}
					}
				}
				break;
			case (short)DataType.TransferServerCommand:
				switch((TransferCommandMessage)header.Message)
				{
				case TransferCommandMessage.Compress:
					// Sends the reply first and then starts compressing; the reply is sent with no
					// flags anyway.
					if (_supportCompression)
					{
						SendData(DataType.TransferCommand, TransferFlags.None, 0
						, (int)TransferCommandMessage.Compress
						, EmptyData);

						_remoteFlags |= TransferFlags.IsCompressed;
					}
					break;
				// The payload is the peer's RSA public key. This side wraps its IV (16 bytes) and
				// key (32 bytes) in one 48-byte block with PKCS#1 v1.5 padding and sends it back.
				// If anything throws, the request is dropped without a reply.
				case TransferCommandMessage.EncryptReqest:
					if (_supportEncryption)
					{
						try
						{
							var wkRsa = new RSACryptoServiceProvider();
							wkRsa.FromXmlString(Encoding.GetString(data));

							using (var ms = new MemoryStream())
							{
								ms.Write(_rijndael.IV, 0, 16);
								ms.Write(_rijndael.Key, 0, 32);

								SendData(DataType.TransferCommand, TransferFlags.None, 0
								, (int)TransferCommandMessage.EncryptReqest
								, wkRsa.Encrypt(ms.ToArray(), false));
							}

							_isRijndaelPending = true;
						}
						catch { }
					}
					break;
				case TransferCommandMessage.Encrypt:
					// Turns encryption on only if this side actually sent a key.
					if(_isRijndaelPending)
					{
						_remoteFlags |= TransferFlags.IsEncrypted;

						_isRijndaelPending = false;
					}
					break;
				case TransferCommandMessage.EncryptCancel:
					_isRijndaelPending = false;
					break;
				}
				break;
			// Handles replies to the requests this side sent from RequestSupport.
			case (short)DataType.TransferCommand:
				switch((TransferCommandMessage)header.Message)
				{
				case TransferCommandMessage.Compress:
					_remoteFlags |= TransferFlags.IsCompressed;
					break;
				case TransferCommandMessage.EncryptReqest:
					bool isSuccess = false;
					try
					{
						// Any result other than 48 bytes, or a failed decrypt, counts as failure.
						data = _localRsa.Decrypt(data, false);
						if(data.Length == 48)
						{
							byte[] iv = new byte[16];
							Array.Copy(data, 0, iv, 0, 16);

							byte[] key = new byte[32];
							Array.Copy(data, 16, key, 0, 32);

							_rijndael.IV = iv;
							_rijndael.Key = key;

							isSuccess = true;
						}
					}
					catch { }
					// This side starts encrypting immediately, but the peer starts only after it
					// reads Encrypt. EncryptCancel instead clears the peer's pending state.
					if(isSuccess)
					{
						_remoteFlags |= TransferFlags.IsEncrypted;
						SendData(DataType.TransferServerCommand, TransferFlags.None, 0, (int)TransferCommandMessage.Encrypt, EmptyData);
					}
					else
					{
						SendData(DataType.TransferServerCommand, TransferFlags.None, 0, (int)TransferCommandMessage.EncryptCancel, EmptyData);
					}
					break;
				}
				break;
			case (short)DataType.Error:
				BaseException ex = null;

				// The first three bytes are the zero-padded prefix, so a payload shorter than
				// three bytes throws here.
				var errorPrefix = System.Text.Encoding.ASCII.GetString(data, 0, 3).TrimEnd('\0');

				using (var ms = new MemoryStream(data, 3, data.Length - 3))
				{
					var bf = new BinaryFormatter { Binder = new ErrorBinder() };

					ex = (BaseException)bf.Deserialize(ms);
				}
				OnReceivedError(new ReceivedErrorEventArgs(this, header, errorPrefix, ex));
				break;
			default:
				OnReceivedBinary(new ReceivedBinaryEventArgs(this, header, data));
				break;
			}
		}

		/// <summary>
		/// The inner using closes the GZipStream, which writes the gzip trailer before ms.ToArray
		/// runs. ToArray still works on a closed MemoryStream.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			using (var ms = new MemoryStream())
			{
				using (var source = new MemoryStream(data))
				using (var compress = new GZipStream(ms, CompressionMode.Compress))
				{
					byte[] buf = new byte[1024];
					int len;
					while (true)
					{
						len = source.Read(buf, 0, buf.Length);
						if (len == 0)
							break;
						compress.Write(buf, 0, len);
					}
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Reverses Compress by reading 1 KB chunks until the gzip stream returns 0.
		/// </summary>
		public static byte[] DeCompress(byte[] data)
		{
			using (var ms = new MemoryStream())
			{
				using (var source = new MemoryStream(data))
				using (var compress = new GZipStream(source, CompressionMode.Decompress))
				{
					byte[] buf = new byte[1024];
					int len;
					while (true)
					{
						len = compress.Read(buf, 0, buf.Length);
						if (len == 0)
							break;
						ms.Write(buf, 0, len);
					}
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Decrypts with the shared _rijndael key and IV, whose defaults are CBC with PKCS7
		/// padding. The input must come from Encrypt with the same key.
		/// </summary>
		private byte[] Decrypt(byte[] data)
		{
			using (var source = new MemoryStream(data))
			using (var trans = _rijndael.CreateDecryptor())
			using (var crypt = new CryptoStream(source, trans, CryptoStreamMode.Read))
			using (var result = new MemoryStream())
			{
				var buf = new byte[1024];
				var len = 0;

				while (true)
				{
					len = crypt.Read(buf, 0, buf.Length);
					if (len == 0)
						break;

					result.Write(buf, 0, len);
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Padding rounds the output up to whole 16-byte blocks. 20 bytes become 32, and 16 bytes
		/// also become 32 because a full pad block is added.
		/// </summary>
		private byte[] Encrypt(byte[] data)
		{
			using (var source = new MemoryStream(data))
			using (var trans = _rijndael.CreateEncryptor())
			using (var crypt = new CryptoStream(source, trans, CryptoStreamMode.Read))
			using (var result = new MemoryStream())
			{
				var buf = new byte[1024];
				var len = 0;

				while (true)
				{
					len = crypt.Read(buf, 0, buf.Length);
					if (len == 0)
						break;

					result.Write(buf, 0, len);
				}
				return result.ToArray();
			}
		}


		/// <summary>
		/// Returns the index of the first zero byte at or after offset, or -1 if there is none. For
		/// example, bytes 61 62 00 63 searched from 0 give 2.
		/// </summary>
		public static int GetNullStringPos(byte[] data, int offset)
		{
			for (int idx = offset; idx <= data.Length - 1; idx++)
			{
				if (data[idx] == 0x00)
					return idx;
			}
			return -1;
		}

		/// <summary>
		/// An error from the peer is read only as exceptions with their Data entries (a dictionary
		/// of values and enums), so no other type is built from what arrives.
		/// </summary>
		private sealed class ErrorBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// Resolves the named type and throws unless it is an exception, an enum, or the
			/// internal dictionary type behind Exception.Data.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !(typeof(Exception).IsAssignableFrom(type) || type.IsEnum || type.FullName.StartsWith("System.Collections.ListDictionaryInternal")))
				{
					throw new System.Runtime.Serialization.SerializationException(typeName);
				}
				return type;
			}
		}
	}
}
