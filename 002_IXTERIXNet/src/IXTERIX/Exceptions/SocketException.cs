/*
 * Wraps a network failure with a log level and a numeric id, and attaches diagnostics to the
 * exception's Data dictionary. These are the remote address, the platform socket error code when
 * the inner exception is a System.Net.Sockets.SocketException, and a hyphenated hex dump of at
 * most the first 1024 payload bytes taken from a stream or an array. The address and the dump are
 * added on a best-effort basis, so a failure while collecting either is swallowed and the
 * exception is still built.
 */
using System;

using System.Net;
using System.IO;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions
{
    public class SocketException : BaseException
    {
        public SocketException(LogLevel level, int id, string message, IPEndPoint remoteEndPoint, Exception inner) : base(level, id, message, inner)
        {
            if (remoteEndPoint != null)
            {
                try
                {
                    this.Data.Add("remote", remoteEndPoint.Address.ToString());
                }
                catch { }
            }
            if (inner is System.Net.Sockets.SocketException)
            {
                this.Data.Add("socketerror", ((System.Net.Sockets.SocketException)inner).ErrorCode);
            }
        }

        public SocketException(LogLevel level, int id, string message, IPEndPoint remoteEndPoint, Exception inner, MemoryStream dataStream)
            : this(level, id, message, remoteEndPoint, inner)
        {
            if (dataStream != null)
            {
                try
                {
                    // Caps the dump: a 5000-byte stream gives len 1024, while an empty stream
                    // gives 0 and adds no "dump" entry.
                    int len = (int)Math.Min(dataStream.Length, 1024L);
                    if (len > 0)
                    {
                        byte[] dump = new byte[len];
                        // Rewinds first, so the dump always starts at byte 0 no matter where the
                        // caller left the stream; as a side effect, the caller's stream position
                        // ends up at len.
                        dataStream.Position = 0L;
                        dataStream.Read(dump, 0, len);
                        this.Data.Add("dump", BitConverter.ToString(dump));
                    }
                }
                catch { }
            }
        }

        public SocketException(LogLevel level, int id, string message, IPEndPoint remoteEndPoint, Exception inner, byte[] data)
            : this(level, id, message, remoteEndPoint, inner)
        {
            if (data != null)
            {
                try
                {
                    int len = Math.Min(data.Length, 1024);
                    if (len > 0)
                    {
                        byte[] dump = new byte[len];
                        Array.Copy(data, dump, len);
                        this.Data.Add("dump", BitConverter.ToString(dump));
                    }
                }
                catch { }
            }
        }
    }
}
