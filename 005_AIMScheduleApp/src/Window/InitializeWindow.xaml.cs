/*
 * Startup splash that fades in, prepares the environment on a BackgroundWorker, and then either
 * opens MainWindow or shows an error before closing. The Loaded handler sizes and centres the
 * window and starts a fade-in. When the fade-in completes, the worker starts; it grants folder
 * permissions, loads settings and waits for the touch UI process. On completion it opens
 * MainWindow only for a true result and then calls Close. The Closing handler turns that call into
 * a fade-out, which ends by notifying MainWindow and closing for real.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IXTERIX;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace AIM.ScheduleApp.Window
{
    /// <summary>
    /// InitializeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InitializeWindow : System.Windows.Window
    {
        /// <summary>初期化処理を行うためのバックグラウンドスレッドです。</summary>
        private BackgroundWorker Worker;
        /// <summary>ウィンドウをフェードアウトしたかを示すブーリアン値です。</summary>
        private bool _isAlreadyFaded = false;
        /// <summary>初期化スプラッシュ表示後に表示するメインウィンドウです。</summary>
        private MainWindow _mainWindow;
        /// <summary>設定ファイルの読み込みが正常に完了したかを示すブーリアン値です。</summary>
        private bool _settingLoadResult = false;
        /// <summary>初期化処理中に実行したタスクを格納する文字列リストです。</summary>
        private List<String> _keysInTask = new List<string>();

        /// <summary>
        /// InitializeWindowクラスのインスタンスを生成します。
        /// </summary>
        public InitializeWindow()
        {
            InitializeComponent();

            // 画面を不可視にしておく
            Opacity = 0;

            // テキストは消しておく
            StatusText.Text = "";
            VersionText.Text = "";

            // バックグラウンド処理の準備
            Worker = new BackgroundWorker();
            Worker.WorkerSupportsCancellation = false;
            // This must be set because DoWork and LoadFiles call ReportProgress; the progress and
            // completion handlers run on the UI thread, where StatusText may be updated.
            Worker.WorkerReportsProgress = true;

            // 進捗変更イベントのイベントハンドラー
            Worker.ProgressChanged += Worker_ProgressChanged;

            // バックグラウンド処理完了イベントのイベントハンドラー
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            // バックグラウンド処理の実際の処理
            Worker.DoWork += Worker_DoWork;

            // ウィンドウ閉じるイベント
            Closing += SplashWindow_Closing;

            // ロードイベント
            this.Loaded += SplashWindow_Loaded;
        }

        /// <summary>
        /// ウィンドウの読み込みが完了した際に発生するイベントです。
        /// </summary>
        private void SplashWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // バージョンを表示
            VersionText.Text = "version " + Constz.AssemblyInfo.Version.ToString();

            // スプラッシュ画像を読み込む
            BitmapImage image = new BitmapImage();
            image.BeginInit();

            // スプラッシュ画面が指定されているかチェック
            if (File.Exists(Constz.File.Splash))
            {
                image.UriSource = new Uri(Constz.File.Splash, UriKind.Absolute);
            }
            else
            {
                image.UriSource = new Uri("pack://application:,,,/Images/Splash.Transparent.png", UriKind.Absolute);
            }

            // OnLoad reads the whole image during EndInit, so PixelWidth and PixelHeight are valid
            // on the next lines and the file is not kept open afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();

            Width = image.PixelWidth;
            Height = image.PixelHeight;


            // ウィンドウの表示位置を指定する
            Size DisplaySize = new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            // Centres the window on the primary screen; for a 1920x1080 screen and an 800x600
            // image, Left is 560 and Top is 240.
            Left = (DisplaySize.Width - Width) / 2;
            Top = (DisplaySize.Height - Height) / 2;


            // Animates Opacity from its starting 0 to 1 over 500 ms; the worker does not start
            // until this animation completes.
            DoubleAnimation animation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(500));
            
            animation.Completed += FadeIn_Completed;
            BeginAnimation(OpacityProperty, animation);
        }

        /// <summary>
        /// Closingイベントのイベントハンドラーです。
        /// </summary>
        private void SplashWindow_Closing(object sender, CancelEventArgs e)
        {
            // The first Close is cancelled and replaced by a 500 ms fade-out. When
            // FadeOut_Completed calls Close again, the flag is already set and the window really
            // closes.
            if (!_isAlreadyFaded)
            {
                _isAlreadyFaded = true;
                e.Cancel = true;

                DoubleAnimation animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(500));

                animation.Completed += FadeOut_Completed;
                BeginAnimation(OpacityProperty, animation);
            }
        }

        /// <summary>
        /// フェードインが正常に完了した際に発生するイベントです。
        /// </summary>
        private void FadeIn_Completed(object sender, EventArgs e)
        {
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// フェードアウトが完了した際に発生するイベントです。
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            if (_mainWindow != null)
            {
                // _mainWindow is assigned only after a successful worker run, so after a failure
                // no window is notified.
                _mainWindow.InitializeWindowClosed();
            }          
            Close();
        }

        /// <summary>
        /// バックグラウンド処理の進捗状況が変更された際に発生するイベントのハンドラです。
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only string states are shown; every ReportProgress call in this class passes a
            // string with percentage 0.
            if ((e.UserState != null) && (e.UserState is String))
            {
                StatusText.Text = (String)e.UserState;
            }
        }

        /// <summary>
        /// バックグラウンド処理が完了したときに発生するイベントのハンドラです。
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // 戻り値がtrueの場合のみ次に進む
            if ((e.Result != null) && ((Boolean)e.Result == true))
            {
                // 次を起動しておく
                _mainWindow = new MainWindow();
                // MainWindow is shown before the splash starts fading out, and it becomes
                // Application.Current.MainWindow. A false or missing result skips this step, and
                // the splash simply closes.
                System.Windows.Application.Current.MainWindow = _mainWindow;
                System.Windows.Application.Current.MainWindow.Show();
            }

            // とじるイベント
            Close();
        }

        /// <summary>
        /// バックグラウンド処理が実行される際に発生するイベントのハンドラです。
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // progress値を進める
            Worker.ReportProgress(0, "初期化しています");

            try
            {
                // 編集可能フォルダーの権限設定
                String homeFolder = Path.Combine(Constz.Folder.Schedule, "primary");
                // Grants the current user full control on the schedule folder, its primary
                // subfolder, primary/schedule.xml and the log folder before settings are loaded.
                SharedFunction.AddFullControlToCurrentUser(Constz.Folder.Schedule);
                SharedFunction.AddFullControlToCurrentUser(homeFolder);
                SharedFunction.AddFullControlToCurrentUser(Path.Combine(homeFolder, "schedule.xml"));
                SharedFunction.AddFullControlToCurrentUser(Constz.Folder.Log);

                // 初期化する
                if (!LoadFiles())
                {
                    // A false result from LoadFiles means the touch UI process was not found in
                    // time; the exception is caught below and logged like any other.
                    throw new FileException(LogLevel.Error, 2020, "タッチ操作プログラムが見つかりませんでした。", string.Join(",", _keysInTask));
                }
              
                e.Result = true;
            }
            catch(Exception exp)
            {
                // ログボディに記録する
                if (exp is BaseException)
                {
                    Log.WriteException((BaseException)exp);
                }
                else
                {
                    // 未知のエラーと見なす　が　これによってこれ以上の例外は発生しないはず
                    try
                    {
                        // Throwing and immediately catching wraps a non-BaseException in
                        // UnknownException, so Log.WriteException receives a BaseException that
                        // carries the original exception.
                        throw new UnknownException(LogLevel.Error, 2021, "初期化中に不明なエラーが発生しました", exp);
                    }
                    catch (BaseException be)
                    {
                        Log.WriteException(be);
                    }
                }

                // 先に進めない
                Worker.ReportProgress(0, exp.Message + "アプリケーションを終了します");
                // The error message stays on the splash for 5 seconds; the false result then makes
                // RunWorkerCompleted close the window without opening MainWindow.
                Thread.Sleep(5000);
               
                e.Result = false;
            }
        }

        /// <summary>
        /// AIM通信を経由してサーバーのアドレスを取得する場合に定期的に呼び出される関数です。
        /// </summary>
        private void Remote_GetServerAddressProgressCallback(String msg)
        {
            // Forwards a progress message to StatusText through the worker's progress event.
            Worker.ReportProgress(0, msg);
        }

        /// <summary>
        /// 設定ファイルを読み込みます。
        /// </summary>
        private bool LoadFiles()
        {
            Worker.ReportProgress(0, string.Format("設定データを読み込んでいます。"));
            Settings._callback = SettingLoadedCallback;
            // Settings.Load is called again and again until SettingLoadedCallback has set
            // _settingLoadResult to true.
            while (!_settingLoadResult)
            {
                Settings.Load();
            }

            int searchCount = 1;
            // With WaitForTouchiUiInitialize = 3, the process is checked up to three times. After
            // the first and second failures the screen shows (1/3) and (2/3) and waits one second
            // each time; a third failure returns false. With a value of 1 or less, a single failed
            // check returns false at once.
            while (SearchTouchUIProcess() == false)
            {
                if (searchCount < Settings.WaitForTouchiUiInitialize)
                {
                    Worker.ReportProgress(0, string.Format("タッチ操作プログラムの起動を待機しています({0}/{1})", searchCount, Settings.WaitForTouchiUiInitialize));
                    searchCount++;
                    Thread.Sleep(1000);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 設定をロードした際に呼び出されるコールバック関数です。
        /// </summary>
        private void SettingLoadedCallback(bool result)
        {
            _settingLoadResult = result;
        }

        /// <summary>
        /// タッチ操作プログラムが起動しているか確認します
        /// </summary>
        private bool SearchTouchUIProcess()
        {
            var IsRunningTouch = false;
            // Only the first process with this name is examined. It counts as running only when
            // its main window title contains the fixed title text.
            var p = Process.GetProcessesByName("AIM.TouchUi");
            if (p.Count() > 0)
            {
                if (p[0].MainWindowTitle.IndexOf("多言語放送サービスソフトウェア") > -1)
                {
                    IsRunningTouch = true;
                }
            }
            return IsRunningTouch;
        }
    }
}
