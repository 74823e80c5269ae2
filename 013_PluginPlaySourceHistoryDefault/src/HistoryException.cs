/*
 * An exception that records the failing history item's script key in its Data.
 */
using System;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace Plugin.PlaySource.History.Default
{
    /// <summary>
    /// 履歴項目の処理に失敗したときの例外。Data["scriptkey"] に項目のスクリプトキーを持つ。
    /// </summary>
    public class HistoryException : BaseException
    {
        public HistoryException(LogLevel level, int id, string message, HistoryInfo history, Exception inner)
            : base(level, id, message, inner)
        {
            // A null history still adds the key, with a null value.
            this.Data.Add("scriptkey", history?.ScriptKey);
        }
    }
}
