/*
 * Reports an invalid parameter, storing the parameter name and the offending value in Data; the
 * shorter constructor passes no inner exception.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class ParamException : BaseException {

        public ParamException(LogLevel level, int id, string message, string param, string value) : this(level, id, message,  param, value, null) {
        }

        public ParamException(LogLevel level, int id, string message, string param, string value, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("param", param);
            this.Data.Add("value", value);
        }
    }
}
