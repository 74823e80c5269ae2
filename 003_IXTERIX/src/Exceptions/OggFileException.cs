/*
 * A file exception for Ogg files; both constructors only forward to FileException, so Data holds
 * the file name plus the base entries.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class OggFileException : FileException {

        public OggFileException(LogLevel level, int id, string message, string filename) : base(level, id, message, filename, null) {
        }

        public OggFileException(LogLevel level, int id, string message, string filename, System.Exception inner) : base(level, id, message, filename, inner) {
        }
    }
}
