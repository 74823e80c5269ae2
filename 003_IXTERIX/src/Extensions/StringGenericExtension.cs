/*
 * Converts a string to any type through that type's TypeConverter, turning every exception into a
 * false result instead of letting it escape.
 */
using System;
using System.ComponentModel;

namespace IXTERIX.Extensions
{
    /// <summary>
    /// 文字列から任意の型への変換
    /// </summary>
    public static class StringGenericExtension
    {
        /// <summary>
        /// 型の TypeConverter で変換します（Nullable・列挙型を含む）。変換できなければ false と default(T) を返します。
        /// </summary>
        public static bool TryParse<T>(this string s, out T value)
        {
            try
            {
                // For T = int, "12" gives 12 and true. "abc" throws inside the converter and gives
                // 0 and false.
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(s);
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }
    }
}
