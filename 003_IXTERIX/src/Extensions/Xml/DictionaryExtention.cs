/*
 * Serializes a dictionary to an XML string by wrapping it in DictionarySerializer and passing that
 * to Serializer.Serialize.
 */
using System.Collections.Generic;

namespace IXTERIX.Extensions.Xml
{
    public static class DictionaryExtention
    {
        public static string ToXml<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return IXTERIX.Xml.Serializer.Serialize<IXTERIX.Xml.DictionarySerializer<TKey, TValue>>(new IXTERIX.Xml.DictionarySerializer<TKey, TValue>(dictionary));
        }
    }
}
