/*
 * Carries only the level, ID, message and inner exception given to the base class and adds no Data
 * entries of its own.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class ComException : BaseException {

        public ComException(LogLevel level, int id,
                            string message, System.Exception inner

                            ) : base(level, id, message, inner) {
        }
    }
}
