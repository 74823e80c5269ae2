using System;

namespace IXTERIX.Broadcasting {
    /// <summary>
    /// 言語ロジックチェックイベントの仮引数
    /// </summary>
    public class LanguageQueryEventArgs : EventArgs {
        /// <summary>
        /// キャンセルフラグ
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// 原稿け行位置
        /// </summary>
        public readonly int LineIndex;

        /// <summary>
        /// 言語コード
        /// </summary>
        public readonly string Language;

        /// <summary>
        /// Handlers set Cancel to veto the given line and language.
        /// </summary>
        public LanguageQueryEventArgs(int lineIndex, string language) {
            LineIndex = lineIndex;
            Language = language;
        }
    }
}
