/*
 * Turns a hyphenated language tag into a ResolvedLangageInfo that lists the tag and each shorter
 * prefix, and caches the result per exact tag string in a static dictionary shared by all callers.
 * Every read and insert happens under a lock on that dictionary. The lookup is repeated inside the
 * second lock, so each tag is added at most once even when threads race.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTERIX.Language
{
    public class Resolver
    {
        private static readonly Dictionary<string, ResolvedLangageInfo> _history;
        private static readonly ResolvedLangageInfo _empty;

        static Resolver()
        {
            _history = new Dictionary<string, ResolvedLangageInfo>();
            _empty = new ResolvedLangageInfo(new System.Collections.Generic.List<string>());
        }

        public static ResolvedLangageInfo Resolve(string lang)
        {
            // Null or empty input returns the shared empty instance, which is never cached.
            if (string.IsNullOrEmpty(lang))
            {
                return _empty;
            }
            //キャッシュ検索
            lock (_history)
            {
                if (_history.ContainsKey(lang))
                {
                    return _history[lang];
                }
            }
            //最初の登録
            string[] wls = lang.Split('-');
            // Tags with an empty segment, such as "en--US" or "-en", also get the shared empty
            // instance and are not cached.
            if (wls.Contains(""))
            {
                return _empty;
            }
            lock (_history)
            {
                if (_history.ContainsKey(lang))
                {
                    return _history[lang];
                }
                List<string> wll = new List<string>();
                wll.Add(lang);
                // Each pass drops one trailing segment: "zh-Hant-TW" yields ["zh-Hant-TW",
                // "zh-Hant", "zh"].
                for (int x = wls.Length - 1; x >= 1; x--)
                {
                    wll.Add(string.Join("-", wls.Take(x)));
                }
                ResolvedLangageInfo wret = new ResolvedLangageInfo(wll);
                // The fallback depends only on the first segment and is matched case-sensitively,
                // so "JA-jp" gets none, and other languages leave FallBack null.
                switch (wls[0])
                {
                    case "ja":
                        wret.FallBack = "ja-JP";
                        break;
                    case "en":
                        wret.FallBack = "en-US";
                        break;
                    case "zh":
                        wret.FallBack = "zh-CN";
                        break;
                    case "ko":
                        wret.FallBack = "ko-KR";
                        break;
                }
                // Two threads missing the cache for the same tag reach this one after the other;
                // the second finds the entry under the lock and returns it.
                _history.Add(lang, wret);
                return wret;
            }
        }
    }
}
