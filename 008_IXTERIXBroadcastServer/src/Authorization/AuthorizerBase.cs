using System;
using System.Collections.Generic;

namespace IXTERIX.BroadcastServer.Authorization
{
    /// <summary>
    /// 認証モジュールの基底クラス
    /// </summary>
    abstract class AuthorizerBase
    {
        /// <summary>
        /// 認証モジュール名
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// 画面に表示する認証方式の名称
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// 画面に表示するアイコン(XAMLから作った要素)
        /// </summary>
        public object Image { get; set; }

        /// <summary>
        /// 承認されたかどうか
        /// </summary>
        public bool IsAuthorized { get; protected set; }

        /// <summary>
        /// 認証期限
        /// </summary>
        public DateTime LimitDate { get; protected set; }

        /// <summary>
        /// 表示用の認証期限
        /// </summary>
        public string LimitDateForDisp { get; protected set; }

        /// <summary>
        /// 画面に表示する認証情報(項目名と値の並び)
        /// </summary>
        public Dictionary<string, IEnumerable<string>> CustomData { get; protected set; } = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// 認証情報が変わったとき
        /// </summary>
        public event EventHandler CustomDataChanged;

        /// <summary>
        /// 認証書発行先ファイル(Constz.File.Authorization)で承認を求めます。
        /// </summary>
        /// <returns>承認されたときはtrue</returns>
        public bool Request()
        {
            return Request(Constz.File.Authorization);
        }

        /// <summary>
        /// 認証ファイルで承認を求めます。
        /// </summary>
        /// <param name="filePath">認証ファイルパス</param>
        /// <returns>承認されたときはtrue</returns>
        public abstract bool Request(string filePath);

        protected void OnCustomDataChanged()
        {
            CustomDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
