/*
 * Shows a confirmation for resuming scheduled automatic broadcasting and hands each answer back
 * through callbacks given to the constructor. The No button returns to the multifunction operation
 * screen through _moveTouchUi and logs the change. Enabling goes through a routed command:
 * CommandBinding_CanExecute enables it from the two flags returned by _remotePlay.
 * ScheduleON_Executed then hides this control, switches automatic broadcasting on through
 * _changeCanSchedulePlayStatus(true) and brings the schedule window forward.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Logs;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ResumeSchesuleConfimUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ResumeSchesuleConfimUserControl : UserControl
    {
        #region メンバ変数
        /// <summary>
        /// スケジュールの自動放送有効化メソッドのコールバック
        /// </summary>
        private Action<bool> _changeCanSchedulePlayStatus;
        /// <summary>
        /// MultifunctionOperationを表示するコールバック
        /// </summary>
        private Action<object, System.Windows.RoutedEventArgs> _moveTouchUi;
        /// <summary>
        /// 遠隔放送IDとリモートPC放送を返すコールバックメソッドのコールバック
        /// </summary>
        private Func<bool[]> _remotePlay;

        /// <summary>
        /// Schedule spritウィンドウをアクティブにするかのコールバックメソッドのコールバック
        /// </summary>
        private Action _activeScheduleWindow;
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// このクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="changeCanSchedulePlayStatus">スケジュールの自動放送のステータスコールバック</param>
        /// <param name="moveTouchUi">MultifunctionOperationを再表示するコールバック</param>
        /// <param name="remotePlay">遠隔放送IDとリモートPC放送を返すコールバックメソッド</param>
        /// <param name="activeScheduleWindow">Schedule spritウィンドウをアクティブにするかのコールバックメソッド</param>
        public ResumeSchesuleConfimUserControl(Action<bool> changeCanSchedulePlayStatus, Action<object, System.Windows.RoutedEventArgs> moveTouchUi,
            Func<bool[]> remotePlay, Action activeScheduleWindow)
        {
            this.InitializeComponent();
            // Only the No button is wired here; the enabling path reaches ScheduleON_Executed
            // through a command binding.
            this.ButtonScheduleNo.Click += new System.Windows.RoutedEventHandler(ButtonScheduleNo_Click);
            _changeCanSchedulePlayStatus = changeCanSchedulePlayStatus;
            _activeScheduleWindow = activeScheduleWindow;
            _moveTouchUi = moveTouchUi;
            _remotePlay = remotePlay;
        }
        #endregion

        #region 自動放送の有効化を保留イベント
        /// <summary>
        /// スケジュールの自動放送の有効化を保留
        /// （MultifunctionOperationを再表示するイベント）
        /// </summary>
        private void ButtonScheduleNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both arguments are null, so the receiving handler must not depend on sender or event
            // data.
            _moveTouchUi(null, null);
            Log.WriteEntry("ButtonScheduleNo_Click",
                string.Format("タッチ操作プログラムのウィンドウをアクティブにしました。"));
        }
        #endregion

        #region スケジュールの自動放送可否の状態取得
        /// <summary>
        /// スケジュールの自動放送可能の可否状態取得
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // e.CanExecute starts false, so the command stays disabled when no _remotePlay
            // callback was given.
            if (_remotePlay != null)
            {
                bool[] _status = _remotePlay();
                // The command is enabled when the first flag is false or the second is true.
                // {false,false} and {true,true} enable it, while {true,false} leaves it disabled.
                // The array needs at least two entries.
                if ((!(_status[0])) || (_status[1]))
                {
                    e.CanExecute = true;
                }
            }
        }
        #endregion

        #region スケジュールの自動放送有効化イベント
        /// <summary>
        /// スケジュールの自動放送を有効化し、この画面を非表示にするイベント
        /// </summary>
        private void ScheduleON_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The control is hidden before the callbacks run, so it is already out of view when
            // automatic broadcasting is switched on and the schedule window is activated.
            this.Visibility = System.Windows.Visibility.Hidden;
            _changeCanSchedulePlayStatus(true);
            _activeScheduleWindow();
            Log.WriteEntry("ScheduleON_Executed",
                string.Format("自動放送が有効になりました。"));
        }
        #endregion
    }
}
