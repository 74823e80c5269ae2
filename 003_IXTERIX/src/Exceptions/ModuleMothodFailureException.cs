/*
 * Reports a failed module function call, storing the module, function, argument and return strings
 * in Data; it never has an inner exception.
 */
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class ModuleMothodFailureException : BaseException {

        public ModuleMothodFailureException(LogLevel level, int id, string message, string module, string func, string args, string returns) : base(level, id, message, null) {
            this.Data.Add("module",  module);
            this.Data.Add("func",    func);
            this.Data.Add("args",    args);
            this.Data.Add("returns", returns);
        }
    }
}
