/*
 * Lets an array of alternating keys and values be turned into a dictionary with extension-call
 * syntax. All the work happens in SharedFunction.ArrayToDictionaly.
 */
using System.Collections.Generic;

namespace IXTERIX.Common
{
    /// <summary>
    /// 配列の拡張メソッド
    /// </summary>
    public static class ArrayExtension
    {
        /// <summary>
        /// キー・値を交互に並べた配列をディクショナリにします（SharedFunction.ArrayToDictionaly）。
        /// </summary>
        public static Dictionary<string, string> ArrayToDictionaly(this string[] array)
        {
            return SharedFunction.ArrayToDictionaly(array);
        }
    }
}
