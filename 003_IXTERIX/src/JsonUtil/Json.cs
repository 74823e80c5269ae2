/*
 * Supplies JSON string escaping, a pretty-printer for already built JSON text, and concrete array
 * and hash builders whose Escape overrides both call EscapeString, so quoted values are escaped
 * the same way in both.
 */
using IXTERIX.JsonUtil.Base;

namespace IXTERIX.JsonUtil
{
    public class Json
    {

        /// <summary>
        /// json文本转义(当字段的值含有需转义字符时)
        /// </summary>
        /// <param name="s">需要被转义的字符串</param>
        /// <returns></returns>
        public static string EscapeString(string s)
        {
            return s.Replace("\\", @"\\").Replace("\"", "\\\"").Replace("/", @"\/").Replace("\r", @"\r").Replace("\n", @"\n").Replace("\t", @"\t").Replace("<", @"\u003c").Replace(">", @"\u003e");
        }

        /// <summary>
        /// 格式化方便阅读
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static string FormatToReadable(string jsonString)
        {
            var builder = new System.Text.StringBuilder();
            // The character after a backslash is copied as is, so an escaped quote such as \"
            // never toggles inQuotes.
            var escaped = false;      // ignore escaped characters (e.g. " or { or })
            var inQuotes = false;
            var indentation = 0;

            foreach (var ch in jsonString)
            {
                if (escaped)
                {
                    escaped = false;
                    builder.Append(ch);
                    continue;
                }

                if (ch == '\\') { escaped = true; builder.Append(ch); continue; }
                if (ch == '\"') { inQuotes = !inQuotes; builder.Append(ch); continue; }
                if (inQuotes) { builder.Append(ch); continue; }

                switch (ch)
                {
                    case ' ':
                        // Only spaces outside strings are dropped, such as the ", " separators
                        // written by the hash builder; tabs and line breaks are kept.
                        continue;
                    case ',':
                        builder.Append(ch);
                        builder.Append("\r\n" + new string('\t', indentation));
                        continue;
                    case '[':
                    case '{':
                        builder.Append(ch);
                        // The level is raised before the tabs are built, so content inside an
                        // object is indented one tab deeper.
                        builder.Append("\r\n" + new string('\t', ++indentation));
                        continue;
                    case '}':
                    case ']':
                        // The level is lowered first so the closing bracket lines up with its
                        // opener; more closers than openers makes the count negative and new
                        // string throws.
                        builder.Append("\r\n" + new string('\t', --indentation));
                        builder.Append(ch);
                        continue;
                    case ':':
                        builder.Append(ch);
                        builder.Append("\t");
                        continue;
                    default:
                        builder.Append(ch);
                        continue;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// 列表
        /// </summary>
        public class ArrayBuilder : BaseArrayBuilder
        {
            protected override string Escape(string s)
            {
                return Json.EscapeString(s);
            }
        }

        /// <summary>
        ///键值对
        /// </summary>
        public class HashBuilder : BaseHashBuilder
        {
            public HashBuilder()
            {
                // Makes keys come out quoted, as "name":1, instead of the bare name:1 given by the
                // empty default.
                this.KeyQuateString = "\"";
            }

            protected override string Escape(string s)
            {
                return Json.EscapeString(s);
            }
        }
    }
}
