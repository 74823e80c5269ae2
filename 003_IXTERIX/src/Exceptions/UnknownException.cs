/*
 * Wraps unclassified failures. Every constructor except the last fixes the level at Error, and the
 * inner-only one uses ID 0 with a fixed generic message.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class UnknownException : BaseException {

        public UnknownException(System.Exception inner) : base(LogLevel.Error, 0, "未定義のエラーが発生しました。", inner) {
        }

        public UnknownException(int id, string message) : base(LogLevel.Error, id, message, null) {
        }

        public UnknownException(int id, string message, System.Exception inner) : base(LogLevel.Error, id, message, inner) {
        }

        public UnknownException(LogLevel level, int id, string message, System.Exception inner) : base(level, id, message, inner) {
        }
    }
}
