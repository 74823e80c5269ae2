/*
 * Common base for the project's exceptions. It records a log level and a numeric ID and, inside an
 * ASP.NET request, puts the client IP and user name in Data. MethodName recovers a method name by
 * parsing a stack trace string, preferring the inner exception's trace over this one's.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class BaseException : System.Exception {

        private int _id;
        private LogLevel _level = LogLevel.Critical;
        private DateTime _date = DateTime.Now;

        public BaseException(LogLevel level, int id, string message, System.Exception inner) : base(message, inner) {
            _level = level;
            _id    = id;

            // The request context lookup is best effort; any failure in it is swallowed, so
            // building the exception never fails for that reason.
            try {
                if (HttpContext.Current != null) {
                    if (HttpContext.Current.Request != null) {
                        this.Data.Add("ip", HttpContext.Current.Request.UserHostAddress);
                    }
                    if (HttpContext.Current.User != null) {
                        this.Data.Add("user", HttpContext.Current.User.Identity.Name);
                    }
                }
            } catch {
            }
        }

        public LogLevel Level {
            get {
                return _level;
            }
            set {
                _level = value;
            }
        }

        public int ID {
            get {
                return _id;
            }
        }

        public string MethodName {
            get {
                // The inner exception usually carries the real throw site. This exception's own
                // trace is tried only when the inner one yields null, and null comes back if both
                // do.
                string methodName = GetMethodFullName(this.InnerException);
                if (methodName == null) {
                    methodName = GetMethodFullName(this);
                }
                return methodName;
            }
        }

        private string GetMethodFullName(System.Exception ex) {
            if (ex == null) {
                return null;
            }
            if (ex.Source == null) {
                return null;
            }
            if (ex.StackTrace == null) {
                return null;
            }

            // Takes the text between the first 'Source.' and the trace's first '('. Example:
            // Source 'IXTERIX' with trace '   at IXTERIX.Xml.Serializer.Deserialize[T](String s)'
            // gives 'Xml.Serializer.Deserialize[T]'. A never-thrown exception has no trace, and a
            // '(' before the header gives a negative length; both return null.
            string header = ex.Source + ".";
            int index1  = ex.StackTrace.IndexOf(header);
            if (index1 < 0) {
                return null;
            }
            index1     += header.Length;
            int index2  = ex.StackTrace.IndexOf("(") - index1;
            if (index2 < 0) {
                return null;
            }
            return ex.StackTrace.Substring(index1, index2);
        }
    }
}
