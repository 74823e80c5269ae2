/*
 * Event payloads for decoded TCP messages. A common base copies the sending client and the
 * header's type, flags, target, timestamp and message number into readonly fields. Each subclass
 * adds the decoded body: raw bytes, a string array, file info with bytes, a zip archive, or an
 * error with a prefix.
 */
using System;

namespace IXTERIX.Net.Tcp.Events
{
    public abstract class ReceivedBaseEventArgs : EventArgs
    {
        public readonly TcpClient Client;
        public readonly short Type;
        public readonly short Flags;
        public readonly int Target;
        public readonly DateTime Timestamp;
        public readonly int Message;

        /// <summary>
        /// Copies the header's value fields at construction, so later changes to the header do not
        /// alter the event.
        /// </summary>
        public ReceivedBaseEventArgs(TcpClient client, MessageHeader header)
        {
            this.Client = client;
            this.Type = header.Type;
            this.Flags = header.Flags;
            this.Target = header.Target;
            this.Timestamp = header.Timestamp;
            this.Message = header.Message;
        }

        /// <summary>
        /// Lets a derived event be built from an already decoded one without its header; both then
        /// refer to the same client object.
        /// </summary>
        public ReceivedBaseEventArgs(ReceivedBaseEventArgs e)
        {
            this.Client = e.Client;
            this.Type = e.Type;
            this.Flags = e.Flags;
            this.Target = e.Target;
            this.Timestamp = e.Timestamp;
            this.Message = e.Message;
        }
    }

    public class ReceivedBinaryEventArgs : ReceivedBaseEventArgs
    {
        /// <summary>
        /// Holds the array passed in, not a copy, so a handler that modifies it changes the
        /// caller's data too.
        /// </summary>
        public readonly byte[] Data;

        public ReceivedBinaryEventArgs(TcpClient client, MessageHeader header, byte[] data)
            : base(client, header)
        {
            this.Data = data;
        }
    }

    public class ReceivedTextEventArgs : ReceivedBaseEventArgs
    {
        public readonly string[] Texts;

        public ReceivedTextEventArgs(TcpClient client, MessageHeader header, string[] texts)
            : base(client, header)
        {
            this.Texts = texts;
        }
    }

    public class ReceivedFileEventArgs : ReceivedBaseEventArgs
    {
        public readonly string FileInfo;
        public readonly byte[] FileData;

        public ReceivedFileEventArgs(TcpClient client, MessageHeader header, string fileInfo, byte[] fileData)
            : base(client, header)
        {
            this.FileInfo = fileInfo;
            this.FileData = fileData;
        }
    }

    public class ReceivedZipEventArgs : ReceivedBaseEventArgs
    {
        public readonly string FileInfo;
        /// <summary>
        /// The archive object is stored as given; nothing here disposes it, so its lifetime is up
        /// to whoever handles the event.
        /// </summary>
        public readonly Ionic.Zip.ZipFile Zip;

        public ReceivedZipEventArgs(TcpClient client, MessageHeader header, string fileInfo, Ionic.Zip.ZipFile zip)
            : base(client, header)
        {
            this.FileInfo = fileInfo;
            this.Zip = zip;
        }
    }

    public class ReceivedErrorEventArgs : ReceivedBaseEventArgs
    {
        public readonly string ErrorPrefix;
        public readonly IXTERIX.Exceptions.BaseException Error;

        public ReceivedErrorEventArgs(TcpClient client, MessageHeader header, string errorPrefix, IXTERIX.Exceptions.BaseException error)
            : base(client, header)
        {
            this.ErrorPrefix = errorPrefix;
            this.Error = error;
        }
    }
}
