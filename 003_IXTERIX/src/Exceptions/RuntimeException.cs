/*
 * A base exception with no inner exception and no extra Data.
 */
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class RuntimeException : BaseException {

        public RuntimeException(LogLevel level, int id, string message) : base(level, id, message, null) {
        }
    }
}
