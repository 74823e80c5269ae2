namespace IXTERIX.TouchUi
{
    /// <summary>
    /// 起動時に使う設定（App.config の値は Properties.Settings）
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// 放送プログラムを探す回数（1回につき約3秒）
        /// </summary>
        public static int WaitForBroadcastServerInitialize = 90;
    }
}
