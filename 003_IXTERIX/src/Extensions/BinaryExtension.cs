/*
 * Copies objects by serializing them with BinaryFormatter into a byte array and reading them back.
 * Every type in the object graph must be serializable, or Serialize throws.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace IXTERIX.Extensions
{
    /// <summary>
    /// BinaryFormatter によるコピーとバイト列変換（対象は [Serializable] であること）
    /// </summary>
    public static class BinaryExtension
    {
        /// <summary>
        /// オブジェクトをバイト列にします。
        /// </summary>
        public static byte[] ToBinary<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                // ToArray returns only the written bytes, not the stream's larger internal buffer.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// バイト列からオブジェクトを復元します。
        /// </summary>
        public static T FromBinary<T>(this byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                // The cast throws InvalidCastException when the stored object is not a T.
                return (T)new BinaryFormatter().Deserialize(ms);
            }
        }

        /// <summary>
        /// オブジェクトの深いコピーを返します。nullはnullのままです。
        /// </summary>
        public static T DeepCopy<T>(this T obj)
        {
            if (obj == null)
            {
                return obj;
            }
            // Every object in the copied graph is a new instance, so changing the copy leaves the
            // original untouched.
            return obj.ToBinary().FromBinary<T>();
        }
    }
}
