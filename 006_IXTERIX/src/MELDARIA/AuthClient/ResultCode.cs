namespace MELDARIA.AuthClient
{
    /// <summary>
    /// 認証結果
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// OK
        /// </summary>
        OK = 0,

        /// <summary>
        /// パスが見つからない
        /// </summary>
        NotFound = 1,

        /// <summary>
        /// 無効（有効期限終わり）
        /// </summary>
        Invalid = 2,

        /// <summary>
        /// 有効期限
        /// </summary>
        Expiration = 3,

        /// <summary>
        /// アプリケーションが新しい
        /// </summary>
        NewerAppVersion = 4,

        /// <summary>
        /// 不一致
        /// </summary>
        Inequality = 5,

        /// <summary>
        /// 認証できない
        /// </summary>
        CannotAuth = 6
    }
}
