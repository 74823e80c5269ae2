/*
 * Wraps a Dictionary so XmlSerializer can read and write it as a <dictionary> element holding one
 * <entry> with <key> and <value> per pair. WriteXml serializes each pair through the nested
 * KeyValueItem type. ReadXml deserializes the entries back, skipping unknown nodes and null or
 * duplicate keys with warning log entries. FromXml strips XML comments, goes through
 * Serializer.Deserialize and returns null on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using IXTERIX.Logs;

namespace IXTERIX.Xml {

    /// <summary>
    /// XMLのシリアル化に対応したDictionaryのサンプルです。
    /// </summary>
    [Serializable()]
    [XmlRoot("dictionary")]
    public sealed class DictionarySerializer<TKey, TValue> : IXmlSerializable {
        /// <summary>Dictionaryインスタンス</summary>
        public readonly Dictionary<TKey, TValue> Dictionary;
        /// <summary>デバッグ用タグ</summary>
        private TagList _tags;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public DictionarySerializer() {
            this.Dictionary = new Dictionary<TKey, TValue>();
            // The tag list, built from the full generic type name, labels the warnings that
            // ReadXml writes.
            _tags = new TagList(new string[] { this.GetType().FullName });
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="dictionary">Dictionaryインスタンス</param>
        public DictionarySerializer(Dictionary<TKey, TValue> dictionary) {
            if(dictionary != null) {
                // The given instance is stored by reference, so entries read later land in the
                // caller's dictionary too.
                this.Dictionary = dictionary;
                _tags = new TagList(new string[] { this.GetType().FullName });
                return;
            }
            this.Dictionary = new Dictionary<TKey, TValue>();
            _tags = new TagList(new string[] { this.GetType().FullName });
        }

        public XmlSchema GetSchema() {
            return (null);
        }

        /// <summary>
        /// Xmlを読み込みます
        /// </summary>
        /// <param name="reader">読み込み用のXmlReaderインスタンス</param>
        public void ReadXml(XmlReader reader) {
            XmlSerializer keySerializer = new XmlSerializer(typeof(KeyValueItem));

            // For '<dictionary/>' there is no end tag to consume, so the single Read moves past
            // the element and nothing is added.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if(isEmpty) {
                return;
            }

            try {
                while(reader.NodeType != XmlNodeType.EndElement) {
                    // Nodes that are not <entry> elements are consumed with ReadInnerXml, so the
                    // loop keeps moving instead of stopping.
                    if(!keySerializer.CanDeserialize(reader)) {
                        reader.ReadInnerXml();
                        continue;
                    }
                    KeyValueItem kv = keySerializer.Deserialize(reader) as KeyValueItem;
                    // The first occurrence of a key wins: two entries with key 'a' keep the first
                    // value and log a warning for the second. The null check matters only for
                    // reference-type keys.
                    if(kv.Key != null) {
                        if(!this.Dictionary.ContainsKey(kv.Key)) {
                            this.Dictionary.Add(kv.Key, kv.Value);
                        } else {
                            Log.WriteEntry(_tags["ReadXml"], string.Format("キー[{0}]が重複するため、登録をスキップ。", kv.Key), LogLevel.Warning);
                        }
                    } else {
                        Log.WriteEntry(_tags["ReadXml"], string.Format("キーがNULL。"), LogLevel.Warning);
                    }
                }
            } finally {
                // Consumes the closing </dictionary> tag so the outer reader continues after this
                // element, and it runs even when an entry throws.
                reader.Read(); // ここでReadしないと例外が出る
            }
        }

        /// <summary>
        /// Xmlに書き込みます
        /// </summary>
        /// <param name="writer">書き込み用のXmlWriterインスタンス</param>
        public void WriteXml(XmlWriter writer) {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops each <entry> from getting
            // xmlns:xsi and xmlns:xsd attributes.
            ns.Add(string.Empty, string.Empty);
            
            var keySerializer = new XmlSerializer(typeof(KeyValueItem));
            
            // Writes one entry per key, in the dictionary's enumeration order.
            var items = this.Dictionary.Keys.Select(key => new KeyValueItem(key, this.Dictionary[key]));
            foreach(var outputObj in items) {
                keySerializer.Serialize(writer, outputObj, ns);
            }
        }

        /// <summary>
        /// Returns null on any failure instead of throwing, including invalid XML.
        /// </summary>
        public static Dictionary<TKey, TValue> FromXml(string serializedXml) {
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(serializedXml);
                // Every comment anywhere in the document is removed before deserializing, so none
                // reach ReadXml.
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("//comment()")) // select all comments
                {
                    node.ParentNode.RemoveChild(node);
                }

                // The cleaned document is deserialized again from its InnerXml, and only the inner
                // Dictionary is returned.
                return IXTERIX.Xml.Serializer.Deserialize<DictionarySerializer<TKey, TValue>>(doc.InnerXml).Dictionary;
            } catch(Exception) {
            }
            return null;
        }
        /// <summary>
        /// キー値の組を格納するクラス
        /// </summary>
        [Serializable()]
        [XmlRoot("entry")]
        public class KeyValueItem {

            /// <summary>
            /// キー
            /// </summary>
            [XmlElement("key")]
            public TKey Key { get; set; }

            /// <summary>
            /// 値
            /// </summary>
            [XmlElement("value")]
            public TValue Value { get; set; }


            /// <summary>
            /// コンストラクター
            /// </summary>
            public KeyValueItem() {
            }

            /// <summary>
            /// コンストラクター
            /// </summary>
            /// <param name="key">キー</param>
            /// <param name="value">値</param>
            public KeyValueItem(TKey key, TValue value) {
                this.Key   = key;
                this.Value = value;
            }

        }
    }
}
