/*
 * Value type that carries one log entry; the file listeners read its fields to format their
 * output. The full constructor stores exactly what it is given and sets IsException from whether
 * ex is non-null, and the listeners check that flag before they read Ex. The compact constructor
 * fixes the level at Information and turns a loose argument list into a Data dictionary of
 * numbered int_ and text_ entries.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Exceptions;

namespace IXTERIX.Logs
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// ログ情報
    /// </summary>
    /// --------------------------------------------------------------------------------
    public struct LogInfo
    {
        /// <summary>
        /// 記録日時
        /// </summary>
        public DateTime Date;

        /// <summary>
        /// ログレベル
        /// </summary>
        public LogLevel Level;

        /// <summary>
        /// エントリメッセージ
        /// </summary>
        public string Message;

        /// <summary>
        /// ID番号
        /// </summary>
        public int ID;

        /// <summary>
        /// メソッド名
        /// </summary>
        public string MethodName;

        /// <summary>
        /// データ一覧
        /// </summary>
        public Dictionary<string, string> Data;

        /// <summary>
        /// 例外の有無
        /// </summary>
        public bool IsException;

        /// <summary>
        /// システム例外クラス
        /// </summary>
        public BaseException Ex;

        /// <summary>
        /// タイプ
        /// </summary>
        public int Type;

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ情報
        /// </summary>
        /// <param name="date">ログを記録した日時</param>
        /// <param name="level">ログのレベル</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="id">ログに付けるID (-1を指定した場合、Exceptionから取得する)</param>
        /// <param name="methodName">メソッド名</param>
        /// <param name="data">追加するデータ</param>
        /// <param name="ex">スローされた例外</param>
        /// --------------------------------------------------------------------------------
        public LogInfo(DateTime date, LogLevel level, string msg, int id, string methodName, Dictionary<string, string> data, BaseException ex)
        {
            this.Date = date;
            this.Level = level;
            this.Message = msg;
            this.ID = id;
            this.MethodName = methodName;
            this.Data = data;
            // IsException is true exactly when ex is non-null; this form always sets Type to 0 and
            // stores id as passed.
            this.IsException = (ex == null)? false: true;
            this.Ex = ex;
            this.Type = 0;
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ情報 (コンパクトログ専用)
        /// </summary>
        /// <param name="date">ログを記録した日時</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="id">ログに付けるID (-1を指定した場合、Exceptionから取得する)</param>
        /// <param name="methodName">メソッド名</param>
        /// <param name="type">タイプ</param>
        /// <param name="args">引数</param>
        /// --------------------------------------------------------------------------------
        public LogInfo(DateTime date, string msg, int id, string methodName, int type, params object[] args)
        {
            LogLevel level = LogLevel.Information;
            int i = 0;
            int j = 0;
            Dictionary<string, string> data = new Dictionary<string, string>();

            // int, short, byte and bool arguments are numbered int_1, int_2 and so on, and strings
            // text_1, text_2 and so on, with separate counters; nulls and other types such as
            // double are skipped. For example, (5, "a", true, 2.5, null, "b") gives int_1=5,
            // text_1=a, int_2=1, text_2=b.
            foreach (object obj in args)
            {
                //  null以外のデータを抜き出し
                if (obj != null)
                {
                    if (obj is int || obj is short || obj is byte || obj is bool)
                    {
                        j++;
                        // Convert.ToInt32 turns a bool into 1 or 0.
                        data.Add(string.Format("int_{0}", j), Convert.ToString(Convert.ToInt32(obj)));
                    }
                    else if (obj is string)
                    {
                        i++;
                        data.Add(string.Format("text_{0}", i), obj as string);
                    }
                }
            }

            this.Date = date;
            this.Level = level;
            this.Message = msg;
            this.ID = id;
            this.MethodName = methodName;
            this.Data = data;
            // Compact entries never carry an exception.
            this.IsException = false;
            this.Ex = null;
            this.Type = type;
        }
    }
}
