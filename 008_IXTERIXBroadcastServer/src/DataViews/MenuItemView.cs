/*
 * One main menu entry: its text, the kind of screen it opens, whether it is top level, and the
 * content to show. The list displays ToString, so screens registered by plugins appear indented by
 * a leading full-width space under their plugin.
 */
namespace IXTERIX.BroadcastServer.DataViews
{
    /// <summary>
    /// メインメニューの項目
    /// </summary>
    public class MenuItemView
    {
        /// <summary>
        /// 表示するテキスト
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 選ばれたときに表示する画面の種類
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>
        /// アプリケーションやプラグインそのものの項目ならtrue、プラグインが登録した画面ならfalse
        /// </summary>
        public bool IsTopLevel { get; set; }

        /// <summary>
        /// 選ばれたときに表示する内容
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// The short form makes a top-level item with no content.
        /// </summary>
        public MenuItemView(string text, ContentType contentType)
            : this(text, contentType, true, null)
        {
        }

        public MenuItemView(string text, ContentType contentType, bool isTopLevel, object content)
        {
            Text = text;
            ContentType = contentType;
            IsTopLevel = isTopLevel;
            Content = content;
        }

        /// <summary>
        /// メニューのリストに表示される文字列です。プラグインが登録した画面は字下げします。
        /// </summary>
        public override string ToString()
        {
            return IsTopLevel ? Text : "　" + Text;
        }
    }
}
