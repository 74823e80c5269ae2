/*
 * Static entry point for logging that forwards every request to one shared LogDispatcher. Until
 * LinkDispatcher has been called with a non-null dispatcher, every write method returns without
 * doing anything, so code may log before logging is set up and those entries are simply dropped.
 * Linking again replaces the dispatcher for all later calls from every caller, and passing null
 * turns logging off. ConvertToLogLevel is a separate helper that maps configuration text to a
 * LogLevel.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Events;
using IXTERIX.Exceptions;

namespace IXTERIX.Logs
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// ログインターフェース
    /// </summary>
    // --------------------------------------------------------------------------------
    public class Log
    {
        /// <summary>
        /// Shared by all overloads; null means no logging target is linked.
        /// </summary>
        private static LogDispatcher _dispatcher = null;

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 文字列をログレベルに変換
        /// </summary>
        /// <param name="s">ログレベルを示す文字列</param>
        /// <returns>ログレベル</returns>
        /// --------------------------------------------------------------------------------
        public static LogLevel ConvertToLogLevel(string s)
        {
            // Null or empty text falls back to Debug, the same as text that is not recognised.
            if (string.IsNullOrEmpty(s))
            {
                return LogLevel.Debug;
            }

            // ToUpper makes the match case-insensitive, so "warn", "Warn" and "WARN" all give
            // Warning; ToUpper uses the current culture.
            switch (s.ToUpper())
            {
                case "CRITICAL":
                    return LogLevel.Critical;
                case "ERROR":
                case "ERR":
                    return LogLevel.Error;
                case "WARNING":
                case "WARN":
                    return LogLevel.Warning;
                // Both spellings map to InformationSub, not to Information.
                case "INFORMATION":
                case "INFO":
                    return LogLevel.InformationSub;
                default:
                    // Anything else, including "DEBUG" or a misspelt name, yields Debug.
                    return LogLevel.Debug;
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ作成をログディスパッチャに橋渡し
        /// </summary>
        /// <param name="dispatcher">ログディスパッチャ</param>
        /// --------------------------------------------------------------------------------
        public static void LinkDispatcher(LogDispatcher dispatcher)
        {
            // No locking is done here; the field is simply replaced, and passing null unlinks
            // logging.
            _dispatcher = dispatcher;
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// --------------------------------------------------------------------------------
        public static void WriteEntry(string methodName, string msg)
        {
            // This check is repeated in every write method, so each write does nothing until a
            // dispatcher is linked.
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.WriteEntry(methodName, msg);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="data">データ一覧</param>
        /// --------------------------------------------------------------------------------
        public static void WriteEntry(string methodName, string msg, Dictionary<string, string> data)
        {
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.WriteEntry(methodName, msg, data);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="level">ログレベル</param>
        /// --------------------------------------------------------------------------------
        public static void WriteEntry(string methodName, string msg, LogLevel level)
        {
            if (_dispatcher == null)
            {
                return;
            }

            // This overload passes null for the data list.
            _dispatcher.WriteEntry(methodName, msg, level, null);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="id">ID</param>
        /// <param name="type">タイプ</param>
        /// <param name="args">引数</param>
        /// --------------------------------------------------------------------------------
        public static void WriteData(string methodName, string msg, int id, int type, params object[] args)
        {
            if (_dispatcher == null)
            {
                return;
            }

            // id, type and args are forwarded unchanged to the dispatcher.
            _dispatcher.WriteData(methodName, msg, id, type, args);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="level">ログレベル</param>
        /// <param name="data">データ一覧</param>
        /// --------------------------------------------------------------------------------
        public static void WriteEntry(string methodName, string msg, LogLevel level, Dictionary<string, string> data)
        {
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.WriteEntry(methodName, msg, level, data);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="level">ログレベル</param>
        /// <param name="id">ID</param>
        /// <param name="data">データ一覧</param>
        /// --------------------------------------------------------------------------------
        public static void WriteEntry(string methodName, string msg, LogLevel level, int id, Dictionary<string, string> data)
        {
            if (_dispatcher == null)
            {
                return;
            }

            // This form passes the id through together with the level and data.
            _dispatcher.WriteEntry(methodName, msg, level, id, data);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求（DEBUGビルド時のみ）
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// --------------------------------------------------------------------------------
        [System.Diagnostics.Conditional("Debug")]
        public static void WriteDebug(string methodName, string msg)
        {
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求（DEBUGビルド時のみ）
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="data">データ一覧</param>
        /// --------------------------------------------------------------------------------
        [System.Diagnostics.Conditional("Debug")]
        public static void WriteDebug(string methodName, string msg, Dictionary<string, string> data)
        {
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログ記録要求
        /// </summary>
        /// <param name="ex">システム例外クラス</param>
        /// --------------------------------------------------------------------------------
        public static void WriteException(BaseException ex)
        {
            // Exceptions go to the dispatcher's own exception path and are dropped as well when
            // nothing is linked.
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.WriteException(ex);
        }
    }
}
