using System;
using System.Drawing;

namespace IXTERIX.JsonUtil.Base
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// データ形式変換クラス
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class ValueConverter
    {
        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Bool型 → String 変換
        /// </summary>
        /// <param name="value"> データ型：bool </param>
        /// <returns> データ型：string </returns>
        /// --------------------------------------------------------------------------------
        public static string ValueToString(bool value)
        {
            // The literals are lowercase because JSON accepts only true and false; bool.ToString
            // would give True and False.
            if (value)
            {
                return "true";
            }
            return "false";
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Color型 → String 変換
        /// </summary>
        /// <param name="value"> データ型：Color </param>
        /// <returns> データ型：string </returns>
        /// --------------------------------------------------------------------------------
        public static string ValueToString(Color value)
        {
            // x2 pads each channel to two lowercase hex digits; for example R=255, G=8, B=0 gives
            // #ff0800.
            return string.Format(@"#{0:x2}{1:x2}{2:x2}", value.R, value.G, value.B);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Color型 → String 変換
        /// </summary>
        /// <param name="value"> データ型：Color </param>
        /// <returns> データ型：string </returns>
        /// --------------------------------------------------------------------------------
        public static string ValueToString(System.Windows.Media.Color value)
        {
            // The WPF colour uses the same format, so colours from either library serialize
            // identically and alpha is ignored here too.
            return string.Format(@"#{0:x2}{1:x2}{2:x2}", value.R, value.G, value.B);
        }
    }
}
