using System.Linq;

namespace IXTERIX {
    /// <summary>
    /// Array関連の拡叙関数
    /// </summary>
    public static class Arrays<T> {
        /// <summary>
        /// 空の配列
        /// </summary>
        public static T[] Empty = (T[]) Enumerable.Empty<T>();
    }
}
