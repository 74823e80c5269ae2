/*
 * Reports a module that is not installed. The four constructors cover a message only, an inner
 * exception, a module name, or a module name with an inner exception.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class ModuleNotInstalledException : BaseException {

        public ModuleNotInstalledException(LogLevel level, int id, string message) : base(level, id, message, null) {
        }

        public ModuleNotInstalledException(LogLevel level, int id, string message, System.Exception inner) : base(level, id, message, inner) {
        }

        public ModuleNotInstalledException(LogLevel level, int id, string message, string module) : this(level, id, message, module, null) {
        }

        /// <summary>
        /// The name is added only when non-empty, so a null or '' module leaves Data without a
        /// 'module' key.
        /// </summary>
        public ModuleNotInstalledException(LogLevel level, int id, string message, string module, System.Exception inner) : base(level, id, message, inner) {
            if(!string.IsNullOrEmpty(module)) {
                this.Data.Add("module", module);
            }
        }
    }
}
