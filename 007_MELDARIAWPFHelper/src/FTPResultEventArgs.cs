/*
 * Event data types for FTP requests, each carrying the request Uri and a success flag. Each
 * FTPResultEventArgs constructor adds at most one payload: a received stream, a file size, a
 * timestamp or an exception. Properties that no constructor sets keep their defaults of null, 0 or
 * DateTime.MinValue. FTPProcessEventArgs carries a data size instead.
 */
using System;
using System.IO;

namespace MELDARIA.WPFHelper
{
    public class FTPResultEventArgs : EventArgs
    {
        public FTPResultEventArgs(Uri uriRequest, bool bSuccess)
        {
            RequestUri = uriRequest;
            IsSuccess = bSuccess;
        }
        public FTPResultEventArgs(Uri uriRequest, bool bSuccess, MemoryStream ms)
        {
            RequestUri = uriRequest;
            IsSuccess = bSuccess;

            ReceivedStream = ms;
        }
        public FTPResultEventArgs(Uri uriRequest, bool bSuccess, Int64 nFileSize)
        {
            RequestUri = uriRequest;
            IsSuccess = bSuccess;
            FileSize = nFileSize;
        }
        public FTPResultEventArgs(Uri uriRequest, bool bSuccess, DateTime ts)
        {
            RequestUri = uriRequest;
            IsSuccess = bSuccess;
            TimeStamp = ts;
        }
        /// <summary>
        /// Supplying an exception always marks the result as failed.
        /// </summary>
        public FTPResultEventArgs(Uri uriRequest, Exception error)
        {
            RequestUri = uriRequest;
            IsSuccess = false;
            Error = error;
        }

        public Uri RequestUri { get; private set; }
        public bool IsSuccess { get; private set; }
        public Exception Error { get; private set; }
        public MemoryStream ReceivedStream { get; private set; }
        public Int64 FileSize { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }

    public class FTPProcessEventArgs : EventArgs
    {
        public FTPProcessEventArgs(Uri uriRequest, bool bSuccess, int nDataSize)
        {
            RequestUri = uriRequest;
            IsSuccess = bSuccess;
            DataSize = nDataSize;
        }

        public Uri RequestUri { get; private set; }
        public bool IsSuccess { get; private set; }
        /// <summary>
        /// Held as Int32, unlike FileSize in FTPResultEventArgs, which is Int64.
        /// </summary>
        public Int32 DataSize { get; private set; }

    }
}
