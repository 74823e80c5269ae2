/*
 * Startup window that runs the connection sequence on a BackgroundWorker. After the optional wait
 * it finds the broadcast server's address, connects on the configured port, requests the plugin,
 * and waits up to 60 seconds for FileArrived to signal _pluginArrived. Status text reaches
 * StatusText through ReportProgress and ProgressChanged. A true result makes the completion
 * handler open MainWindow. On any failure the error is logged and shown for five seconds, and the
 * window simply closes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.TouchUi.Window
{
    /// <summary>
    /// InitializeWindow.xaml の相互作用ロジック
    /// 放送プログラムを探して接続し、タッチ用プラグインを受け取ってからメインウィンドウを開きます。
    /// </summary>
    public partial class InitializeWindow : System.Windows.Window
    {
        /// <summary>初期化処理を行うためのバックグラウンドスレッドです。</summary>
        private BackgroundWorker Worker;
        /// <summary>プラグインフォルダの受信完了を知らせます。</summary>
        private ManualResetEvent _pluginArrived = new ManualResetEvent(false);

        public InitializeWindow()
        {
            InitializeComponent();

            StatusText.Text = "";
            // Constz.AssemblyInfo is null until Constz.Init has run, so Init must come first or
            // this line throws.
            VersionText.Text = "version " + Constz.AssemblyInfo.Version.ToString();

            Worker = new BackgroundWorker();
            Worker.WorkerSupportsCancellation = false;
            Worker.WorkerReportsProgress = true;
            Worker.ProgressChanged += Worker_ProgressChanged;
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            Worker.DoWork += Worker_DoWork;

            // Work starts only once the window has loaded, so the first status messages have a
            // visible place to appear.
            this.Loaded += (sender, e) => Worker.RunWorkerAsync();
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The is-check alone already rejects null; any non-string state is ignored.
            if ((e.UserState != null) && (e.UserState is String))
            {
                StatusText.Text = (String)e.UserState;
            }
        }

        /// <summary>
        /// 成功したときだけメインウィンドウを開きます。失敗時はこの画面が閉じてアプリケーションが終了します。
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork sets true only after connecting and receiving the plugin; false leads
            // straight to Close.
            if ((e.Result != null) && ((Boolean)e.Result == true))
            {
                var mainWindow = new MainWindow();
                // The new window becomes the application's main window before this one closes.
                System.Windows.Application.Current.MainWindow = mainWindow;
                mainWindow.Show();
            }

            Close();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Worker.ReportProgress(0, "初期化しています");
            // The handler is attached before the plugin request is sent, so a quick reply is not
            // missed.
            Client.Remote.FileLoader.FileArrived += FileLoader_FileArrived;

            try
            {
                // 起動引数 wait の秒数だけ、放送プログラムの起動を待つ
                Thread.Sleep(Constz.StartupWaitSeconds * 1000);

                var port = IXTERIX.TouchUi.Properties.Settings.Default.Port;
                // Each message from the address search is forwarded to the status text.
                var address = Client.Remote.GetServerAddress(port, msg => Worker.ReportProgress(0, msg));

                Worker.ReportProgress(0, "放送プログラムに接続しています");
                Client.Remote.Host.Connect(address, port);

                Worker.ReportProgress(0, "プラグインを受信しています");
                Client.Remote.FileLoader.PluginRequest(FileKey.Plugin);
                // WaitOne returns false once 60 seconds pass without the plugin, and that becomes
                // error 2022.
                if (!_pluginArrived.WaitOne(TimeSpan.FromSeconds(60)))
                {
                    throw new BaseException(LogLevel.Error, 2022, "放送プログラムからプラグインを受信できませんでした。", null);
                }

                e.Result = true;
            }
            catch (Exception exp)
            {
                if (exp is BaseException)
                {
                    Log.WriteException((BaseException)exp);
                }
                else
                {
                    try
                    {
                        // Unknown exceptions are wrapped as UnknownException 2021 and caught
                        // again, so they are logged the same way as BaseException.
                        throw new UnknownException(LogLevel.Error, 2021, "初期化中に不明なエラーが発生しました", exp);
                    }
                    catch (BaseException be)
                    {
                        Log.WriteException(be);
                    }
                }

                // Shows the original exception's message, then pauses five seconds so the user can
                // read it before the window closes.
                Worker.ReportProgress(0, exp.Message + "アプリケーションを終了します");
                Thread.Sleep(5000);

                e.Result = false;
            }
            finally
            {
                // Detached in finally, so the handler never outlives this initialization run.
                Client.Remote.FileLoader.FileArrived -= FileLoader_FileArrived;
            }
        }

        private void FileLoader_FileArrived(object sender, FileEventArgs e)
        {
            // Only the plugin key releases the wait; any other arriving file is ignored.
            if (e.FileInfo == FileKey.Plugin)
            {
                _pluginArrived.Set();
            }
        }
    }
}
