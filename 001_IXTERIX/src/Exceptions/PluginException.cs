/*
 * Exception for plugin errors that adds the plugin's assembly name and version to Data when both
 * the plugin and its AssemblyInfo are present.
 */
using System;
using IXTERIX.Plugin;

namespace IXTERIX.Exceptions {
    public class PluginException : BaseException {
        public PluginException(Logs.LogLevel level, int id, string message,
            IPluginCore plugin)
            : this(level, id, message, plugin, null) {
        }

        public PluginException(Logs.LogLevel level, int id, string message, IPluginCore plugin, Exception inner)
            : base(level, id, message, inner) {
            // A null plugin or AssemblyInfo adds nothing, leaving only what the base constructor
            // set.
            if (plugin != null && plugin.AssemblyInfo != null) {
                Data.Add("pluginname", plugin.AssemblyInfo.Name);
                Data.Add("pluginversion", plugin.AssemblyInfo.Version);
            }
        }
    }
}
