/*
 * Abstract base that gives this plugin's IPluginCore types a shared identity: a fixed id and sort
 * order of 500, a settable Icon, and assembly information read once when an instance is
 * constructed.
 */
using System.Reflection;
using IXTERIX.Plugin;
using IXTERIX.Util;

namespace Plugin.TextSpeech.VoiceText
{
    public abstract class PluginBase : IPluginCore
    {
        protected const int PLUGIN_ID = 500;
        protected const int SORT_ORDER = 500;

        private AssemblyInfo _assemblyInfo;

        public PluginBase()
        {
            _assemblyInfo = new AssemblyInfo( Assembly.GetExecutingAssembly());
        }

        public AssemblyInfo AssemblyInfo
        {
            get
            {
                return _assemblyInfo;
            }
        }

        public string Icon { get; set; }
        public int Id { get { return PLUGIN_ID; } }

        public int SortOrder { get{return SORT_ORDER;} }
    }
}
