/*
 * Lists the text of playing scripts in a scrollable overlay panel, one text block per run of
 * same-language text, with a button that hides the overlay.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;


namespace Plugin.NowPlaying
{
	/// <summary>
    /// ScriptViewControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ScriptViewControl : UserControl
	{
		public ScriptViewControl()
		{
			this.InitializeComponent();
			this.HideButton.Click += new RoutedEventHandler(Close_Click);
		}

		public void ScrollToTop()
		{
			if ( ! this.Dispatcher.CheckAccess() ) {
				this.Dispatcher.Invoke(
					new Action(() => this.ScrollToTop() ) );
				return;
			}
			this.ScriptPanelScroll.ScrollToTop();
		}

		public void SetScript(ScriptPlayInfo[] spis, string[] langs)
		{
			// Because the panel is cleared first, a null spis leaves it empty.
			this.ScriptPanel.Children.Clear();
			if ( spis == null ) {
				return;
			}


			foreach ( string lang in langs ) {
				// 前に要素があれば区切りを入れる
				if ( this.ScriptPanel.Children.Count > 0 ) {
					Border separator = new Border();
					separator.Style = (Style)this.FindResource("SeparatorStyle");
					this.ScriptPanel.Children.Add( separator );
				}


				foreach ( ScriptPlayInfo spi in spis ) {
					StringBuilder sb = new StringBuilder();
					// Plain items in the language are joined into one block. A matching
					// LanguageSet first flushes that text and then gets its own block, and a
					// LanguageSet in another language is skipped. For example, items A, set S and
					// B, all in "ja", give the blocks A, S, B.
					foreach ( TreeBase tr in spi.FixedScript.SubItems ) {
						// LanguageSet の場合は 別の TextBlock として追加する
						if ( tr is LanguageSet ) {
							if ( tr.Language.Equals( lang ) ) {
								if ( sb.Length > 0 ) {
									this.AddTextBlock( sb.ToString() );
									sb.Clear();
								}
								this.AddTextBlock( tr.ToString() );
							}
							continue;
						}

						// same language
						if ( tr.Language.Equals( lang ) ) {
							sb.Append( tr.ToString() );
							continue;
						}
					}
					if ( sb.Length > 0 ) {
						this.AddTextBlock( sb.ToString() );
						sb.Clear();
					}
				}
			}
		}

		/// <summary>
		/// TextBlock インスタンスを生成するメソッド
		/// </summary>
		/// <param name="text">設定する文字列</param>
		private void AddTextBlock(string text)
		{
			TextBlock tb = new TextBlock();
			tb.Style = (Style)this.FindResource( "ScriptTextStyle" );
			tb.Text = text;
			this.ScriptPanel.Children.Add( tb );
		}

		private void Close_Click(Object sender, RoutedEventArgs e)
		{
			// Hidden keeps the overlay's layout space, unlike the Collapsed state that
			// NowPlayingControl uses.
			this.Visibility = Visibility.Hidden;
		}
	}
}
