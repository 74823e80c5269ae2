/*
 * Reports a failed module property access, storing the module, property and value strings in Data,
 * with no inner exception.
 */
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class ModulePropertyFailureException : BaseException {

        public ModulePropertyFailureException(LogLevel level, int id, string message, string module, string property, string value) : base(level, id, message, null) {
            this.Data.Add("module",   module);
            this.Data.Add("property", property);
            this.Data.Add("value",    value);
        }
    }
}
