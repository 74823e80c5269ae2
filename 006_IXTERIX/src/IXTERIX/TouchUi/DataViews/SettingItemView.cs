using System;
using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.TouchUi.DataViews
{
    /// <summary>
    /// 設定画面をビューを管理
    /// </summary>
    public class SettingItemView
    {
        /// <summary>
        /// 表示するテキスト
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 設定画面起動時のクラス
        /// </summary>
        public System.Action Action { get; set; }

        /// <summary>
        /// 起動するブロック
        /// </summary>
        public FrameworkElement Block { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="text">表示するテキスト</param>
        /// <param name="action">起動クラス</param>
        /// <param name="block">起動するブロック</param>
        public SettingItemView(string text, Action action, FrameworkElement block)
        {
            // The values are stored as given. The parameterless constructor leaves all three
            // properties null, so callers must check for null before invoking Action or showing
            // Block.
            Text = text;
            Action = action;
            Block = block;
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public SettingItemView()
        {
        }
    }
}
