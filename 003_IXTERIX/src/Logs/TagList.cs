/*
 * Builds and caches dotted names made of a class name plus a tag, which the logging code uses as
 * method names. The constructor joins its arguments with dots once, and the indexer adds a key to
 * that name on first use and returns the cached string after that.
 */
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Exceptions;
using IXTERIX.Events;

namespace IXTERIX.Logs
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// タグを持たせた名前空間付きクラス名を保持するクラス
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class TagList
    {
        private string _className;
        private Dictionary<string, string> _dic;

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="namespaceOrClass">名前空間付きクラス名</param>
        /// --------------------------------------------------------------------------------
        public TagList(params string[] namespaceOrClass)
        {
            if (namespaceOrClass != null)
            {
                // For example, ("IXTERIX.Logs", "Foo") gives IXTERIX.Logs.Foo; a null array leaves
                // the name empty.
                this._className = string.Join(".", namespaceOrClass);
            }
            else
            {
                this._className = "";
            }

            this._dic = new Dictionary<string, string>();
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// タグ付き名前空間付きクラス名を返す
        /// </summary>
        /// <param name="key">タグ名</param>
        /// --------------------------------------------------------------------------------
        public string this[string key]
        {
            get
            {
                if (string.IsNullOrEmpty(key))
                {
                    // A null or empty key returns the bare class name and is not cached.
                    return this._className;
                }
                else if (this._dic.ContainsKey(key))
                {
                    return this._dic[key];
                }
                else
                {
                    // With an empty class name the key is used alone, so there is no leading dot;
                    // class A.B and key Run give A.B.Run.
                    string tagName = this._className.Length == 0 ? key : this._className + "." + key;
                    this._dic.Add(key, tagName);
                    return tagName;
                }
            }
        }
    }
}
