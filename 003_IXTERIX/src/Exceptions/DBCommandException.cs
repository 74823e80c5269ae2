/*
 * Reports a failed SQL command. It adds the caller's name/value pair or dictionary entries to
 * Data, then the command name, the SQL text and each parameter value as text. Data.Add throws on a
 * duplicate key, so caller keys must not clash with 'cmd', 'sql', 'param[...]' or the base's 'ip'
 * and 'user'.
 */
using System;
using System.Web;
using System.Collections.Generic;

using IXTERIX.Logs;
using System.Data.SqlClient;

namespace IXTERIX.Exceptions {
    public class DBCommandException : BaseException {
        public DBCommandException(LogLevel level, int id, string message,

                                  string cmdName, SqlCommand cmd,
                                  System.Exception inner

                                  ) : base(level, id, message, inner) {
            AddData(cmdName, cmd);
        }

        public DBCommandException(LogLevel level, int id, string message,

                                  string name, string value,
                                  string cmdName, SqlCommand cmd,
                                  System.Exception inner

                                  ) : base(level, id, message, inner) {
            this.Data.Add(name, value);
            AddData(cmdName, cmd);
        }

        public DBCommandException(LogLevel level, int id, string message,

                                  Dictionary<string, string> data,
                                  string cmdName, SqlCommand cmd,
                                  System.Exception inner

                                  ) : base(level, id, message, inner) {
            foreach (KeyValuePair<string, string> pair in data) {
                this.Data.Add(pair.Key, pair.Value);
            }
            AddData(cmdName, cmd);
        }

        private void AddData(string cmdName, SqlCommand cmd) {
            if (cmdName != null) {
                this.Data.Add("cmd", cmdName);
            }

            if (cmd != null) {
                this.Data.Add("sql", cmd.CommandText);

                foreach (SqlParameter param in cmd.Parameters) {
                    // A parameter named '@id' gives the key 'param[@id]'. A null Value is stored
                    // as an empty string, and DBNull.Value also prints as empty through
                    // ToString().
                    string key = string.Format("param[{0}]", param.ParameterName);
                    string val = "";
                    if (param.Value != null) {
                        val = param.Value.ToString();
                    }
                    this.Data.Add(key, val);
                }
            }
        }
    }
}
