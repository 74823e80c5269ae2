namespace Plugin.PlaySource.History.Default
{
    /// <summary>
    /// Numeric values travel as the remote message code, so existing members must keep their
    /// numbers.
    /// </summary>
    public enum MessageCode
    {
        /// <summary>
        /// 不明
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 履歴請求。
        /// <para>Text1: 請求する期間の開始日時。ISO8601。例: 2021-01-01T00:00:00.0000000+09:00</para>
        /// <para>Return: 2 in Message</para>
        /// </summary>
        RequestHistory = 1,

        /// <summary>
        /// 履歴。
        /// <para>Text1: ここまでの期間の最終更新日時。ISO8601。</para>
        /// <para>Text2: 履歴リスト(JSON)。</para>
        /// <para>Request: 1 in Message</para>
        /// </summary>
        History = 2
    }
}
