/*
 * Serializes a list to an XML string by wrapping it in ListSerializer and passing that to
 * Serializer.Serialize.
 */
using System.Collections.Generic;

namespace IXTERIX.Extensions.Xml
{
    public static class ListExtention
    {
        public static string ToXml<T>(this List<T> list)
        {
            return IXTERIX.Xml.Serializer.Serialize<IXTERIX.Xml.ListSerializer<T>>(new IXTERIX.Xml.ListSerializer<T>(list));
        }
    }
}
