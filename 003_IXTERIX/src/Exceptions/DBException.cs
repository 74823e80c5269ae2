/*
 * Reports a database failure without a command object, optionally adding one name/value pair or
 * every entry of a dictionary to Data.
 */
using System;
using System.Web;
using System.Collections.Generic;

using IXTERIX.Logs;
using System.Data.SqlClient;

namespace IXTERIX.Exceptions {
    public class DBException : BaseException {
        public DBException(LogLevel level, int id, string message,

                           System.Exception inner
                           ) : base(level, id, message, inner) {
        }

        public DBException(LogLevel level, int id, string message,

                           string name, string value,
                           System.Exception inner

                           ) : base(level, id, message, inner) {
            this.Data.Add(name, value);
        }

        public DBException(LogLevel level, int id, string message,

                           Dictionary<string, string> data,
                           System.Exception inner

                           ) : base(level, id, message, inner) {
            // A null data argument throws NullReferenceException at this loop. A key already
            // present, such as the base's 'ip' or 'user', throws ArgumentException.
            foreach (KeyValuePair<string, string> pair in data) {
                this.Data.Add(pair.Key, pair.Value);
            }
        }
    }
}
