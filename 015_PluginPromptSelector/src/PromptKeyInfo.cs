/*
 * Holds one prompt's key, language and talker, plus a byte Score that PromptSelector overwrites on
 * each query. The comparison orders entries by descending score, so List.Sort puts the best
 * candidate first.
 */
namespace Plugin.PromptSelector
{
    class PromptKeyInfo : System.IComparable
    {
        public PromptKeyInfo(string key)
        {
            Key = key;
            // A key-only entry has empty language and talker.
            Language = string.Empty;
            Talker = string.Empty;
            Score = 0;
        }

        public PromptKeyInfo(string key, string language, string talker)
        {
            Key = key;
            Language = language;
            Talker = talker;
            Score = 0;
        }

        public PromptKeyInfo(string key, string language, string talker, byte score)
        {
            Key = key;
            Language = language;
            Talker = talker;
            Score = score;
        }

        #region プロパティ
        public string Key { get; }
        public string Language { get; }
        public string Talker { get; }
        public byte Score { get; set; }

        #endregion
        public void ClearScore()
        {
            Score = 0;
        }

        #region IComparable

        /// <summary>
        /// The comparison is reversed: if this Score is 22 and the other is 21, it returns -1, so
        /// 22 sorts before 21. Equal scores return 0.
        /// </summary>
        int System.IComparable.CompareTo(object obj)
        {
            // A null argument counts as smaller, so this instance sorts after it.
            if (obj == null) return 1;

            PromptKeyInfo k = obj as PromptKeyInfo;
            if (k != null)
            {
                if (k.Score < this.Score)
                {
                    return -1;
                }
                if (k.Score > this.Score)
                {
                    return 1;
                }
                    return 0;
            }
            else
            {
                // Comparing with anything other than a PromptKeyInfo throws.
                throw new System.ArgumentException("objがKeyValueClassではありません");
            }
        }
        #endregion
    }
}
