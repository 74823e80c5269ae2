/*
 * Holds the assembly info, fixed at construction, and the icon, settable later, shown on a
 * plugin's information screen.
 */
using System.Windows;
using IXTERIX.Util;

namespace IXTERIX.BroadcastServer.DataViews
{
    /// <summary>
    /// プラグインの情報画面のビュー
    /// </summary>
    public class PluginView
    {
        /// <summary>
        /// プラグインのアセンブリ情報
        /// </summary>
        public AssemblyInfo AssemblyInfo { get; private set; }

        /// <summary>
        /// プラグインのアイコン
        /// </summary>
        public FrameworkElement Image { get; set; }

        public PluginView(AssemblyInfo assemblyInfo)
        {
            AssemblyInfo = assemblyInfo;
        }
    }
}
