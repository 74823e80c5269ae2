/*
 * Reports a file problem and always stores the file name under the 'file' key in Data; the shorter
 * constructor passes no inner exception.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class FileException : BaseException {

        public FileException(LogLevel level, int id, string message, string filename) : base(level, id, message, null) {
            this.Data.Add("file", filename);
        }

        public FileException(LogLevel level, int id, string message, string filename, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("file", filename);
       }
    }
}
