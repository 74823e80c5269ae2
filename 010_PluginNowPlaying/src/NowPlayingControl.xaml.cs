/*
 * Shows an on-air or standby status for a script in a bar control, and raises
 * ShowNowPlayingRequest when its button is clicked. NowPlayingSetting changes the texts and shows
 * or collapses the control. NowPlayScriptChangeSetting changes only the texts. Either may be
 * called from any thread, because each first re-enters itself on the dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Scripting;
using IXTERIX.Broadcasting;


namespace Plugin.NowPlaying
{
	/// <summary>
    /// NowPlayingControl.xaml の相互作用ロジック
	/// </summary>
	public partial class NowPlayingControl : UserControl
	{
		public NowPlayingControl()
		{
			this.InitializeComponent();
			// The control starts collapsed, so nothing shows until NowPlayingSetting reports a
			// playing script.
			this.Visibility = Visibility.Collapsed;
			this.textStatus.Text = "放送中";
			this.textConfirm.Text = string.Empty;
			this.ShowPlayingButton.Click += new RoutedEventHandler(ShowPlayingButton_Click);
		}

		public event EventHandler ShowNowPlayingRequest;
		private void ShowPlayingButton_Click(Object sender, RoutedEventArgs e)
		{
			if ( this.ShowNowPlayingRequest != null ) {
				this.ShowNowPlayingRequest.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// 放送中・待機中の表示を変える
		/// </summary>
		/// <param name="isNowPlaying">放送中ならtrue、待機中ならfalse</param>
		/// <param name="script">プレイ中のスクリプト</param>
		internal void NowPlayingSetting(bool isNowPlaying, Script script)
		{
			// Dispatcher.Invoke blocks until the nested call has updated the UI, so this method
			// returns only after the change is made.
			if ( ! this.Dispatcher.CheckAccess() ) {
				this.Dispatcher.Invoke(
					new Action( () => this.NowPlayingSetting(isNowPlaying, script) ) );
				return;
			}
			if ( isNowPlaying ) {
				// Callers must pass a non-null script whenever isNowPlaying is true, because
				// ToString is called on it here.
				this.textConfirm.Text = script.ToString();
				this.textStatus.Text = "放送中";
				this.Visibility = Visibility.Visible;

			} else {
				this.textConfirm.Text = string.Empty;
				this.textStatus.Text = "待機中";
				this.Visibility = Visibility.Collapsed;
			}
		}




		internal void NowPlayScriptChangeSetting(bool isNowPlaying, Script script)
		{
			if ( ! this.Dispatcher.CheckAccess() ) {
				this.Dispatcher.Invoke(
					new Action( () => this.NowPlayScriptChangeSetting(isNowPlaying, script) ) );
				return;
			}
			// 放送中のスクリプトが変更された時
			if ( isNowPlaying ) {
				this.textConfirm.Text = script.ToString();
				this.textStatus.Text = "放送中";

			} else {
				// 放送中でなければ
				this.textConfirm.Text = string.Empty;
				this.textStatus.Text = "待機中";
			} 
		}
	}
}
