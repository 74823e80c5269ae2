namespace IXTERIX.TouchUi
{
    /// <summary>
    /// アプリケーションのクローズ状態
    /// </summary>
    public enum CloseState : byte
    {
        /// <summary>
        /// 通常
        /// </summary>
        None,

        /// <summary>
        /// クローズ中
        /// </summary>
        Closing,

        /// <summary>
        /// クローズ済み
        /// </summary>
        Closed,

        /// <summary>
        /// スケジュール終了表示
        /// </summary>
        ScheduleExit
    }
}
