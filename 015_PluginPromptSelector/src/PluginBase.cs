/*
 * Supplies the IPluginCore identity for plugins derived from it. Id and SortOrder both return
 * fixed constants (600 each), Icon is a plain settable property, and the constructor captures
 * AssemblyInfo once.
 */
using IXTERIX.Broadcasting;
using IXTERIX.Plugin;
using IXTERIX.Util;

namespace Plugin.PromptSelector
{
    public abstract class PluginBase : IPluginCore
    {
        #region IPluginCore コードの生成

        public int Id
        {
            get
            {
                return PLUGIN_ID;
            }
        }

        public int SortOrder
        {
            get
            {
                return SORT_ORDER;
            }
        }

        public string Icon
        {
            get;
            set;
        }

        #endregion

        public PluginBase()
        {
            // GetExecutingAssembly returns the assembly holding this constructor, so a subclass
            // defined in another assembly still reports this one.
            _assemblyInfo = new AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());
        }

        public AssemblyInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        #region const field
        protected const int PLUGIN_ID = 600;
        protected const int SORT_ORDER = 600;
        #endregion

        #region private Field
        AssemblyInfo _assemblyInfo;
        #endregion

    }
}
