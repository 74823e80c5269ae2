/*
 * Reports a registry problem, storing the key path under 'key' in Data, with or without an inner
 * exception.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class RegistoryException : BaseException {

        public RegistoryException(LogLevel level, int id, string message, string key) : base(level, id, message, null) {
            this.Data.Add("key", key);
        }

        public RegistoryException(LogLevel level, int id, string message, string key, Exception ex) : base(level, id, message, ex) {
            this.Data.Add("key", key);
        }
    }
}
