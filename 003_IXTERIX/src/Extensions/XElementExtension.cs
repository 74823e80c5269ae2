/*
 * Reads and writes an element's inner XML as a string, and reads an element's text as a nullable
 * value through StringGenericExtension.TryParse.
 */
using System.Linq;
using System.Xml.Linq;

namespace IXTERIX.Extensions
{
    /// <summary>
    /// XElement の拡張メソッド
    /// </summary>
    public static class XElementExtension
    {
        /// <summary>
        /// 子ノードをXML文字列で返します。要素がnullならnullを返します。
        /// </summary>
        public static string ReadInnerXml(this XElement elem)
        {
            if (elem == null)
            {
                return null;
            }
            // Each child is serialized without added indentation or line breaks, and the results
            // are joined with no separator.
            return string.Concat(elem.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// 子ノードをXML文字列の内容で置き換えます。null・空文字なら子ノードを空にします。
        /// </summary>
        public static void WriteInnerXml(this XElement elem, string xml)
        {
            elem.RemoveNodes();
            if (!string.IsNullOrEmpty(xml))
            {
                // Wrapping the text in a temporary inner element lets several sibling nodes or
                // bare text parse as one document. PreserveWhitespace keeps spaces between nodes.
                // Malformed XML throws after the old children are already removed.
                elem.Add(XElement.Parse("<inner>" + xml + "</inner>", LoadOptions.PreserveWhitespace).Nodes());
            }
        }

        /// <summary>
        /// 要素の値を T? に変換します。要素が無い、または変換できなければnullです。
        /// </summary>
        public static T? ToNullable<T>(this XElement elem) where T : struct
        {
            T value;
            // Value joins the text of all descendants, so <n>1<b>2</b></n> is parsed as "12".
            if (elem != null && elem.Value.TryParse<T>(out value))
            {
                return value;
            }
            return null;
        }
    }
}
