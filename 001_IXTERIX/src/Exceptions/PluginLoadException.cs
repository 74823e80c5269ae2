/*
 * Exception for plugin loading failures of interface T; when a PluginInfo is given, it records T's
 * full name, the assembly path and the class name in Data.
 */
using System;
using IXTERIX.Plugin.HostTool;

namespace IXTERIX.Exceptions {
    public class PluginLoadException<T> : BaseException {
        public PluginLoadException(Logs.LogLevel level, int id, string message,
            PluginInfo<T> pi)
            : this(level, id, message, pi, null) {
        }

        public PluginLoadException(Logs.LogLevel level, int id, string message, PluginInfo<T> pi, Exception inner)
            : base(level, id, message, inner) {
            // A null pi leaves Data without these three entries.
            if (pi != null) {
                Data.Add("type", typeof(T).FullName);
                Data.Add("location", pi.Location);
                Data.Add("classname", pi.ClassName);
            }
        }
    }
}
