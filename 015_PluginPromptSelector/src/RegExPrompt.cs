/*
 * Parses one prompt key with the same language/talker pattern PromptSelector uses, but ignoring
 * case. It keeps the original key, the parsed language and talker, and a simplified key with that
 * block replaced by "l.*.*". IsFixedStyle records whether the pattern matched. An unmatched key
 * keeps an empty language and talker and uses the original key as its simplified key. Equality and
 * hashing depend only on the original key.
 */
using System;
using System.Text.RegularExpressions;

namespace Plugin.PromptSelector
{
    #region RegExPrompt
    class RegExPrompt : IEquatable<RegExPrompt>
    {
        #region Constructor
        public RegExPrompt(string originalKey)
        {
            _originalKey = originalKey;
            _isFixedStyle = false;
            _lang = string.Empty;
            _talker = string.Empty;
            _simplifiedKey = originalKey;
            Regex r = new Regex(@"^(?<before>.*?)(?<=^|\.)(?<paramblock>l\.(?<lang>[^.]*)\.(?<talker>[^.]*))(?<after>.*)$",
                RegexOptions.IgnoreCase);
            Match m = r.Match(originalKey);
            if (m.Success)
            {
                _isFixedStyle = true;
                _lang = m.Groups["lang"].Value;
                _talker = m.Groups["talker"].Value;

                // Rebuilds the block from its own first letter and the parsed parts, which equals
                // the matched block, so Replace swaps the whole block. For example, "a.L.ja.f1.b"
                // becomes "a.l.*.*.b". Text outside the block keeps its case, unlike
                // PromptSelector's bucket names.
                string paramblockFix = string.Format("{0}.{1}.{2}", m.Groups["paramblock"].Value.Substring(0, 1), Lang, Talker);
                _simplifiedKey = string.Format("{0}{1}{2}",
                                                m.Groups["before"].Value,
                                                m.Groups["paramblock"].Value.Replace(paramblockFix, "l.*.*"),
                                                m.Groups["after"].Value);

            }
        }
        #endregion

        #region Property
        public string OriginalKey
        {
            get { return _originalKey; }
        }

        public bool IsFixedStyle
        {
            get { return _isFixedStyle; }
        }

        public string Lang
        {
            get { return _lang; }
        }

        public string Talker
        {
            get { return _talker; }
        }

        public string SimplifiedKey
        {
            get { return _simplifiedKey; }
        }
        #endregion

        #region HashCode
        /// <summary>
        /// The hash comes from OriginalKey, matching what Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return this.OriginalKey.GetHashCode();
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Compares OriginalKey with ordinal, case-sensitive string equality, so keys differing
        /// only in case are unequal.
        /// </summary>
        bool IEquatable<RegExPrompt>.Equals(RegExPrompt other)
        {
            if (other == null)
            {
                return false;
            } 
                return (this.OriginalKey == other.OriginalKey);
        }
        #endregion

        #region Field
        private string _originalKey;
        private bool _isFixedStyle;     // TTSフォルダ方式。lガイドラインに準拠。
        private string _lang;
        private string _talker;
        private string _simplifiedKey;
        #endregion

    }
    #endregion
}
