/*
 * Wraps a List<T> so XmlSerializer can read and write it as a <list> element. Each item is
 * serialized with T's own XmlSerializer and root name. FromXml goes through
 * Serializer.Deserialize, which throws on bad input.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IXTERIX.Xml {

    /// <summary>
    /// XMLのシリアル化に対応したListのサンプルです。
    /// </summary>
    [Serializable()]
    [XmlRoot("list")]
    public sealed class ListSerializer<T> : IXmlSerializable {
        /// <summary>Listインスタンス</summary>
        public readonly List<T> List;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ListSerializer() {
            this.List = new List<T>();
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="list">Listインスタンス</param>
        public ListSerializer(List<T> list) {
            // A null list is replaced by an empty one; otherwise the caller's list is used by
            // reference, not copied.
            if(list == null) {
                this.List = new List<T>();
                return;
            }
            this.List = list;
        }

        public XmlSchema GetSchema() {
            return (null);
        }

        /// <summary>
        /// Xmlを読み込みます
        /// </summary>
        /// <param name="reader">読み込み用のXmlReaderインスタンス</param>
        public void ReadXml(XmlReader reader) {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if(isEmpty) {
                return;
            }

            try {
                while(reader.NodeType != XmlNodeType.EndElement) {
                    // Reading stops at the first node that is not a T element, so later items are
                    // not added; the finally Read still runs.
                    if(!serializer.CanDeserialize(reader)) {
                        return;
                    }
                    T t = (T) serializer.Deserialize(reader);
                    this.List.Add(t);
                }
            } finally {
                // After a full loop this consumes the </list> end tag so the outer serializer
                // resumes after the wrapper.
                reader.Read(); // ここでReadしないと例外が出る
            }

        }

        /// <summary>
        /// Xmlに書き込みます
        /// </summary>
        /// <param name="writer">書き込み用のXmlWriterインスタンス</param>
        public void WriteXml(XmlWriter writer) {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // The empty namespace mapping keeps xmlns:xsi and xmlns:xsd off each item element.
            ns.Add(string.Empty, string.Empty);
            
            var serializer = new XmlSerializer(typeof(T));
            foreach(var outputObj in this.List) {
                serializer.Serialize(writer, outputObj, ns);
            }
        }

        public static List<T> FromXml(string xml) {
            // Unlike the dictionary's FromXml, errors are not caught here and reach the caller;
            // '<list/>' yields an empty list.
            return Serializer.Deserialize<ListSerializer<T>>(xml).List;
        }
    }
}
