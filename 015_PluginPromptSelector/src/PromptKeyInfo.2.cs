/*
 * Holds a prompt key, optionally with language and talker, and a byte score that orders instances:
 * higher scores first, equal scores by key.
 */
using System;

namespace Plugin.PromptSelector
{
    internal class PromptKeyInfo : IComparable<PromptKeyInfo>
    {
        public string Key;
        public string Language;
        public string Talker;

        /// <summary>
        /// Only the three-argument constructor sets this, so single-key instances report false.
        /// </summary>
        private bool _isLanguage;

        public bool IsLanguage
        {
            get
            {
                return _isLanguage;
            }
        }

        public byte Score
        {
            get;
            set;
        }

        public PromptKeyInfo(string key)
        {
            Key = key;
        }

        public PromptKeyInfo(string key, string language, string talker)
        {
            Key = key;
            Language = language;
            Talker = talker;
            _isLanguage = true;
        }

        public int CompareTo(PromptKeyInfo other)
        {
            // A null other sorts after this instance.
            if (other == null)
            {
                return -1;
            }

            if (Score == other.Score)
            {
                return string.Compare(Key, other.Key);
            }
            else
            {
                // Negated so higher scores sort first: 5 against 3 gives a negative result.
                return -Score.CompareTo(other.Score);
            }
        }

        internal void ClearScore()
        {
            // A zero score ties with other cleared items, leaving key order to decide.
            Score = 0;
        }
    }
}
