/*
 * Base class for this plugin's entry classes: it reports the info of the assembly that holds this
 * code, plus a fixed id and sort order, both 1010.
 */
using System.Drawing;
using System.Reflection;
using IXTERIX.Plugin;
using IXTERIX.Util;

namespace Plugin.NowPlaying
{
	public abstract class PluginBase : IPluginCore
	{
		private AssemblyInfo _assemblyInfo;
		
		protected const int PLUGIN_ID = 1010;

		protected const int SORT_ORDER = 1010;

		public PluginBase()
		{
			_assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
		}

		public AssemblyInfo AssemblyInfo
		{
			get { return _assemblyInfo; }
		}

		public string Icon
		{
			get;
			set;
		}

		public int Id
		{
			get { return PLUGIN_ID; }
		}

		public int SortOrder
		{
			get { return SORT_ORDER; }
		}
	}
}
