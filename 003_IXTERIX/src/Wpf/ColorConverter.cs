using System.Windows.Media;

namespace IXTERIX.Wpf
{
    /// <summary>
    /// 文字列（"#AARRGGBB"、"#RRGGBB"、色名）から色への変換
    /// </summary>
    public static class ColorConverter
    {
        /// <summary>
        /// 文字列を色に変換します。空の場合は透明、解釈できない文字列は FormatException になります。
        /// </summary>
        public static Color ConvertFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Colors.Transparent;
            }
            return (Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
        }
    }
}
