/*
 * A list of PromptKeyInfo entries that PromptSelector keeps for each bucket key. It adds a
 * membership test by Key that ignores case and a reset of every score before ranking, and both
 * helpers skip null entries.
 */
using System;
using System.Collections.Generic;

namespace Plugin.PromptSelector
{
    class PromptKeyCollection : List<PromptKeyInfo>
    {
        public bool ContainsPromptKey(string chk)
        {
            foreach (var s in this)
            {
                if (s != null && string.Equals(s.Key, chk, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        public void ClearScores()
        {
            foreach (var pki in this)
            {
                pki?.ClearScore();
            }
        }
    }
}
