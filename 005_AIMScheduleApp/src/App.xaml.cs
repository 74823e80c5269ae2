using System;
using System.IO;
using System.Text;
using System.Windows;
using IXTERIX.Logs;
using IXTERIX.Util;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private LogDispatcher _dispatcher;

        /// <summary>
        /// データフォルダ（"/datapath フォルダ" で指定、既定は共通アプリケーションデータ）を決めてログを開始します。
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int index = Array.FindIndex(e.Args, arg => arg.ToLower() == "/datapath");
            Constz.Folder.OverrideProgramDataRoot(index >= 0 && index + 1 < e.Args.Length ? e.Args[index + 1] : "");
            Constz.Init();

            this._dispatcher = new LogDispatcher();
            this._dispatcher.AddListner(
                new LogFileCyclicListener(
                    Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".log"),
                    Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".back.log"),
                    Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".err.log")
                )
                {
                    Encoding = Encoding.UTF8,
                    Delimiter = "\t",
                    ErrorPrefix = Constz.ErrorPrefix,
                }
            );
            this._dispatcher.FlushInterval = 500d;
            this._dispatcher.Start();
            Log.LinkDispatcher(this._dispatcher);

            var assemblyLogHelper = new AssemblyLogHelper(Constz.AssemblyInfo);
            assemblyLogHelper.Refresh();
            Log.WriteEntry("Application_Startup", "起動。", assemblyLogHelper.Logdata);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Log.WriteEntry("Application_Exit", "終了。");
            this._dispatcher.Flush();
        }
    }
}
