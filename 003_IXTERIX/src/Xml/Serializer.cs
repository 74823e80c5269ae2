/*
 * Static helpers that turn objects into XML strings or files with XmlSerializer and back again.
 * String output omits the XML declaration. Deserialize<T> first scans the whole text and rejects
 * input with no element, then deserializes from a fresh stream. The file helpers use UTF-8 and
 * overwrite or open the given path.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IXTERIX.Xml {

    /// <summary>
    /// XMLのシリアル化に対応
    /// </summary>
    public class Serializer { 

        /// <summary>
        /// 指定したオブジェクトをXML文字列にして返します。
        /// </summary>
        /// <param name="obj">Xml化するオブジェクト</param>
        /// <typeparam name="T">Xml化するオブジェクトの型</typeparam>
        /// <returns>Xml化された文字列</returns>
        public static string Serialize<T>(T obj) {
            var setting = new XmlWriterSettings();
            setting.OmitXmlDeclaration = true;
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix suppresses the default xmlns:xsi and xmlns:xsd declarations
            // on the root.
            ns.Add(string.Empty, string.Empty);
            using(var ms = new MemoryStream()) {
                using (var sr = new StreamReader(ms)) {
                    using (var xw = XmlWriter.Create(ms, setting)) {                       
                        var serializer = new XmlSerializer(typeof(T));
                        serializer.Serialize(xw, obj, ns);
                        // The writer wrote into ms; rewinding to 0 lets the reader on the same
                        // stream read the XML from the start.
                        ms.Position = 0;
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        public static string Serialize(object obj) {
            var setting = new XmlWriterSettings();
            setting.OmitXmlDeclaration = true;
            using(var ms = new MemoryStream()) {
                using (var sr = new StreamReader(ms)) {
                    using (var xw = XmlWriter.Create(ms, setting)) {                       
                        // Uses the runtime type of obj, so a derived instance is written as
                        // itself, and a null obj throws NullReferenceException. Unlike
                        // Serialize<T>, namespace declarations are not suppressed.
                        var serializer = new XmlSerializer(obj.GetType());
                        serializer.Serialize(xw, obj);
                        ms.Position = 0;

                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// 指定したXML文字列をオブジェクトにして返します。
        /// </summary>
        /// <param name="s">XML文字列</param>
        public static T Deserialize<T>(string s) {
            // The string is encoded to UTF-8 bytes for the reader; a null s throws
            // ArgumentNullException here.
            using(var ms = new MemoryStream(Encoding.UTF8.GetBytes(s))) {
                try {
                    // エントリーの数を取得する
                    XmlReader reader = XmlReader.Create(ms);
                    int entryCount = 0;
                    // Reading to the end also checks that the text is well-formed, so malformed
                    // XML throws XmlException before deserialization starts.
                    while(reader.Read()) {
                        XmlNodeType type = reader.NodeType;
                        // ここではXmlの解析結果から「Element」型のみをカウントしています。
                        if (type == XmlNodeType.Element) {
                            entryCount++;
                        }
                    }
                    // At least a root is required; "<list/>" is a saved empty list.
                    if(entryCount < 1) {
                        throw new XmlException("エントリーが見つかりません。");
                    }
                } catch(Exception ex) {
                    throw ex;
                }
            }

            // A new stream is needed because the counting pass read the first one to its end and
            // disposed it.
            using(var ms = new MemoryStream(Encoding.UTF8.GetBytes(s))) {
                try {
                    var serializer = new XmlSerializer(typeof(T));
                    // Serializer errors, such as a root element that doesn't match T, surface as
                    // InvalidOperationException.
                    return (T) serializer.Deserialize(ms);
                } catch(Exception ex) {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 指定したXML文字列をオブジェクトにして返します。
        /// </summary>
        /// <param name="s">XML文字列</param>
        /// <param name="type">シリアライズするオブジェクトのType</param>
        /// <returns>Xmlを展開したオブジェクト</returns>
        public static object Deserialize(string s, Type type) {
            // Skips the element count check and deserializes directly as the given type.
            using(var ms = new MemoryStream(Encoding.UTF8.GetBytes(s))) {
                var serializer = new XmlSerializer(type);
                return serializer.Deserialize(ms);
            }
        }

        /// <summary>
        /// 指定したオブジェクトをXML化しファイルに保存する
        /// </summary>
        /// <param name="obj">対象のオブジェクト</param>
        /// <param name="filePath">ファイルのパス</param>
        /// <typeparam name="T">Xml化するオブジェクトの型</typeparam>
        public static void SerializeToFile<T>(T obj, string filePath) {
            // FileMode.Create truncates an existing file, so its previous contents are replaced.
            using(FileStream fs = new FileStream(filePath, FileMode.Create)) {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(sw, obj);
                }
            }
        }

        /// <summary>
        /// XMLシリアル化に対応したオブジェクトをXMLファイルから読み込み
        /// </summary>
        /// <param name="filePath">ファイルのパス</param>
        /// <typeparam name="T">変換可能なオブジェクトの型</typeparam>
        /// <returns>変換したオブジェクト</returns>
        public static T DeserializeFromFile<T>(string filePath) {
            // FileMode.Open requires the file to exist; otherwise it throws FileNotFoundException.
            using(FileStream fs = new FileStream(filePath, FileMode.Open)) {
                using(StreamReader sr = new StreamReader(fs, Encoding.UTF8)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T) serializer.Deserialize(sr);
                }
            }
        }
    }
}
