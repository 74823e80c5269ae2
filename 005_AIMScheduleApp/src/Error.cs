namespace AIM.ScheduleApp
{
    /// <summary>
    /// エラー番号（スケジュールファイルの書式エラーはスケジュール放送プラグインと同じ番号）
    /// </summary>
    internal static class Error
    {
        internal enum AppCommon2
        {
            BUSINESS_FORMAT_IS_INVALID = 6011,
        }
    }
}
