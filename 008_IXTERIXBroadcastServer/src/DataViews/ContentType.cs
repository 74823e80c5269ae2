namespace IXTERIX.BroadcastServer.DataViews
{
    /// <summary>
    /// メインメニューの項目が表示する画面の種類
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// 全般(アプリケーション情報)
        /// </summary>
        App,

        /// <summary>
        /// ログ
        /// </summary>
        Log,

        /// <summary>
        /// プラグイン情報
        /// </summary>
        Plugin,

        /// <summary>
        /// プラグインが登録した画面
        /// </summary>
        Custom,
    }
}
