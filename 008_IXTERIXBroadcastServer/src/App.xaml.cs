/*
 * At startup the shared constants are initialized and the running executable's path is written to
 * the profile as GUIPATH; an exception the UI thread leaves unhandled is logged and ends the app
 * with exit code 1.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using MELDARIA.WPFHelper;

namespace IXTERIX.BroadcastServer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 起動時処理 (GUIに復帰する場合はPortal.ProfileのGUIPATHも合わせて設定しなければならない)
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Constz.Init();

            // GUIPATHの再書き込み
            string appPath = ProfileHelper.GetAppPath();
            ProfileHelper.WriteProfileString("AIM.BroadcastServer", "Settings", "GUIPATH", appPath);
        }

        /// <summary>
        /// UIスレッドのハンドルしない例外
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            // A BaseException is logged as itself, so the wrapper below carries no inner
            // exception.
            if (ex is BaseException)
            {
                Log.WriteException((BaseException)e.Exception);
                ex = null;
            }

            try
            {
                throw new UnknownException(LogLevel.Error, 1003, "UIスレッドでハンドルされないエラーが発生しました。アプリケーションは終了します。", ex);
            }
            catch (BaseException ex2)
            {
                Log.WriteException(ex2);
            }

            Environment.ExitCode = 1;
            // Marking it handled stops WPF's default crash handling, so Shutdown can close the app
            // normally.
            e.Handled = true;
            Shutdown();
        }
    }
}
