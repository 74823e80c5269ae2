/*
 * Holds the result of resolving one language tag: a read-only list of candidate tags ordered from
 * most to least specific, plus an optional fallback culture. ToString renders the Resolver's
 * result for "en-GB" as "en-GB, en(en-US)".
 */
using System.Collections.ObjectModel;
using System.Text;

namespace IXTERIX.Language
{
    public class ResolvedLangageInfo
    {
        public ReadOnlyCollection<string> Resolved;
        /// <summary>
        /// 自動登録されたもの
        /// </summary>
        public string FallBack
        {
            get;
            internal set;
        }

        internal void SetFallBack(string fallBack)
        {
            FallBack = fallBack;
        }

        internal ResolvedLangageInfo(System.Collections.Generic.List<string> langs)
        {
            // AsReadOnly wraps the given list rather than copying it, so later changes to that
            // list show through Resolved.
            Resolved = langs.AsReadOnly();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join(", ", Resolved));
            if(!string.IsNullOrEmpty(FallBack))
            {
                sb.AppendFormat("({0})", FallBack);
            }
            return sb.ToString();
        }

    }
}
