/*
 * Starts a separate broadcast server process if one can be found, then initializes Constz and
 * builds a log dispatcher whose file listener is chosen by a setting. It logs the loaded
 * assemblies and the runtime version, and turns a wait argument into Constz.StartupWaitSeconds. An
 * unhandled exception on the UI thread is logged and wrapped in an UnknownException, the remote
 * host is disposed, and the app shuts down with exit code 1. On exit it saves settings, logs
 * assemblies loaded since startup and flushes the dispatcher, using _dispatcher and
 * _assemblyLogHelper as set up by the startup handler.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Util;
using MELDARIA.DotNetHelper;
using System.Diagnostics;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created in Application_Startup and flushed in Application_Exit; it stays null until the
        /// startup handler has run.
        /// </summary>
        private LogDispatcher _dispatcher;
        /// <summary>
        /// Built from the class's full type name; indexing it with a method name gives the value
        /// each handler passes to Log.WriteEntry as its method tag.
        /// </summary>
        private TagList _tags;
        /// <summary>
        /// Refreshed once at startup and again at exit, so the exit log can report assemblies that
        /// were not present in the startup snapshot.
        /// </summary>
        private AssemblyLogHelper _assemblyLogHelper;

        internal App()
            : base()
        {
            // Only the tag list is made here; Log calls have no dispatcher until
            // Application_Startup links one.
            this._tags = new TagList(this.GetType().FullName);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Any failure to locate or launch the broadcast server is swallowed, so the
            // application still starts and logging still gets set up.
            try
            {
                // 独立起動を考慮するため、BroadcastServerをここで触ってしまう
                var entryPath = Path.GetDirectoryName(ProfileHelper.GetAppPath());
                // The first candidate is a Broadcast folder next to the executable's directory,
                // e.g. an exe in ...\App\TouchUi gives
                // ...\App\TouchUi\..\Broadcast\AIM.BroadcastServer.exe.
                var broadcastServerPath = Path.Combine(new String[] { entryPath, ".." , "Broadcast", "AIM.BroadcastServer.exe" });
                if (!File.Exists(broadcastServerPath))
                {
                    // The fallback reads GUIPATH from the current user's registry profile; the
                    // empty default fails the File.Exists check below, so nothing is started.
                    broadcastServerPath = ProfileHelper.GetProfileString("AIM.BroadcastServer", "Settings", "GUIPATH", "");
                }
                if (File.Exists(broadcastServerPath))
                {
                    ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                    pInfo.FileName = broadcastServerPath;
                    // The data root is wrapped in quotes so a path containing spaces reaches the
                    // server as a single argument.
                    pInfo.Arguments = "/datapath \"" + Common.Constz.Folder.ProgramDataRoot + "\"";
                    // The process is started and not kept; nothing in this class waits for it or
                    // stops it.
                    System.Diagnostics.Process.Start(pInfo);
                }
            }
            catch(Exception)
            { 
            }

            // Must run before the listeners are built, because they read Constz.Folder.Log and
            // Constz.AssemblyInfo.
            Constz.Init();

            var methodName = this._tags["Application_Startup"];

            // The listener choice depends on LogMethod: "daily" in any letter case selects
            // date-named files, and any other value, including null, selects the size-rotated
            // pair.
            this._dispatcher = new LogDispatcher();

            // ログメソッドで分岐
            if (IXTERIX.TouchUi.Properties.Settings.Default.LogMethod?.ToLower() == "daily")
            {
                // Daily files are named assembly name + "-" + yyyy-MM-dd + ".log", and the shared
                // setting is read as the number of days to keep.
                this._dispatcher.AddListner(
                    new LogFileDailyListener(
                    Constz.Folder.Log, Constz.AssemblyInfo.Name + "-", "yyyy-MM-dd", ".log",
                    Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".err.log")
                    )
                    {
                        KeepDays = IXTERIX.TouchUi.Properties.Settings.Default.LogCyclicSizeMBOrDailyKeepDays,
                        Encoding = Encoding.UTF8,
                        Delimiter = "\t",
                        ErrorPrefix = "TUI",
                    }
                );
            }
            else
            {
                // Cyclic mode writes to a current file and a .back.log file, and the same shared
                // setting is read as a size in MB.
                this._dispatcher.AddListner(
                    new LogFileCyclicListener(
                        Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".log"),
                        Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".back.log"),
                        Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".err.log")
                    )
                    {
                        CyclicSizeMB = IXTERIX.TouchUi.Properties.Settings.Default.LogCyclicSizeMBOrDailyKeepDays,
                        Encoding = Encoding.UTF8,
                        Delimiter = "\t",
                        ErrorPrefix = "TUI",
                    }
                );

            }
            // Set before Start so the dispatcher uses this interval from its first flush.
            this._dispatcher.FlushInterval = 500d;
            this._dispatcher.Start();
            // From here on, the static Log calls in this class go to this dispatcher.
            Log.LinkDispatcher(this._dispatcher);

            this._assemblyLogHelper = new AssemblyLogHelper(Constz.AssemblyInfo);
            // This first Refresh records the startup set of assemblies; Application_Exit refreshes
            // again and compares against it.
            this._assemblyLogHelper.Refresh();

            Log.WriteEntry(methodName, "起動。", this._assemblyLogHelper.Logdata);
            Log.WriteEntry(methodName, string.Format("実行時の.NET Frameworkランタイムバージョンは「{0}」です。", System.Environment.Version.ToString()), this._assemblyLogHelper.LogdataGac);

            // 引数のパース
            var mode = CommandMode.None;
            // The arguments are read as a two-state machine. The keyword wait, -wait or /wait (any
            // case) switches to Wait, and the next argument is taken as seconds. For example,
            // "/wait 10" sets StartupWaitSeconds to 10.
            foreach (string arg in e.Args)
            {
                if (mode == CommandMode.None)
                {
                    switch(arg.ToLower())
                    {
                        case "wait":
                        case "-wait":
                        case "/wait":
                            mode = CommandMode.Wait;
                            break;
                    }
                }
                else
                {
                    if (mode == CommandMode.Wait)
                    {
                        int seconds;
                        // A non-numeric value after the keyword is consumed but ignored, so
                        // StartupWaitSeconds keeps its earlier value.
                        if (int.TryParse(arg, out seconds)) {
                            Constz.StartupWaitSeconds = seconds;
                        }
                    }
                    // The mode resets after one value, so with "/wait 5 /wait 8" the last value,
                    // 8, is the one kept.
                    mode = CommandMode.None;
                }
            }
        }

        private enum CommandMode : byte
        {
            None = 0,
            Wait = 1
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var methodName = this._tags["Application_DispatcherUnhandledException"];

            var ex = e.Exception;

            // キャッチされていない例外がTOAExceptionならログに記録する。
            if (ex is IXTERIX.Exceptions.BaseException)
            {
                // An exception that is already a BaseException is logged here, and ex is cleared
                // so the wrapper below does not carry it a second time as its inner exception.
                Log.WriteException((IXTERIX.Exceptions.BaseException)e.Exception);
                // 記録済みとする
                ex = null;
            }

            // より上位の情報を露わにする
            try
            {
                // 自分で例外を出力
                throw new UnknownException(Logs.LogLevel.Error, 2003, "UIスレッドでハンドルされないエラーが発生しました。アプリケーションは終了します。", ex);
            }
            catch (IXTERIX.Exceptions.BaseException te)
            {
                // その場で出力を行う（UIスレッドはこれで終了するため）
                Log.WriteException(te);
            }

            // サーバーへの接続を終了
            try
            {
                // Errors during disposal are ignored so that shutdown still goes ahead.
                Client.Remote.Host.Dispose();
            }
            catch { }

            // 異常終了フラグを設定し、アプリ終了
            System.Environment.ExitCode = 1;
            // Marking the exception handled stops WPF's default crash path; Shutdown then raises
            // Exit, so Application_Exit still saves settings and flushes the log.
            e.Handled = true;
            this.Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            var methodName = this._tags["Application_Exit"];

            // プロパティを保存
            IXTERIX.TouchUi.Properties.Settings.Default.Save();

            // ロードされているアセンブリログを更新し比較
            this._assemblyLogHelper.Refresh();

            // ロードされていないアセンブリがある場合はログを記録する
            if (this._assemblyLogHelper.CountAll > 0)
            {
                // Written only when the second Refresh reports at least one entry.
                Log.WriteEntry(methodName, "起動時にロードされていなかった、後からロードされたアセンブリを列挙します。", this._assemblyLogHelper.GetLogdataAll());
            }

            // 終了アナウンスを書く
            Log.WriteEntry(methodName, "終了。");

            // バッファをすべて吐き出してから終わる
            this._dispatcher.Flush();

        }


    }
}
