/*
 * Holds display language names in lower case. The operating-system culture is captured once when
 * the type loads, the UI language starts equal to it and can be changed later, and the default is
 * fixed. Setting Ui accepts only names that the CultureInfo constructor accepts; any other name is
 * ignored and the old value is kept.
 */
using System.Globalization;

namespace IXTERIX.Language
{
    class DisplayLanguage
    {
        private static string _os;
        private static string _ui;
        private static readonly string _default;

        static DisplayLanguage()
        {
            var wci = CultureInfo.CurrentCulture;
            string wname = wci.Name.ToLower();
            _os = wname;
            _ui = wname;
            _default = "en-us";
        }

        public static string Os
        {
            get
            {
                return _os;
            }
        }
        public static string Ui
        {
            get
            {
                return _ui;
            }
            set
            {
                try
                {
                    // The CultureInfo is built only to validate the name. An unknown or null name
                    // throws, the empty catch swallows the exception, and _ui keeps its previous
                    // value.
                    new CultureInfo(value);
                    _ui = value.ToLower();
                }
                catch
                {
                }
            }
        }

        public static string Default
        {
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// ja優先で言語を選択する(jaが無い場合は先頭の言語)
        /// </summary>
        /// <param name="langs"></param>
        /// <returns></returns>
        public static string ChoicePrimary(string[] langs)
        {
            if (langs == null || langs.Length == 0)
            {
                return null;
            }
            // Matching is exact and case-sensitive, so "ja-jp" or "JA" does not count: {"en",
            // "ja-jp"} returns "en".
            foreach (string wlang in langs)
            {
                if (wlang == "ja")
                {
                    return "ja";
                }
            }

            return langs[0];
        }
    }
}
