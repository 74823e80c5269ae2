/*
 * Touch plugin that places the status bar in the host's "SecondBar" slot and the script overlay in
 * "Overlay", and keeps the bar in step with line index 0 through host events. Release must be
 * called before Initialize, because Initialize uses the host it stores. A click on the bar's
 * button fills the overlay from the host's current play info and asks the host to show it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Plugin;
using IXTERIX.Scripting;
using IXTERIX.Wpf.Controls;


namespace Plugin.NowPlaying.Touch
{
	public class TouchPlugin : PluginBase, ITouchPlugin
	{
		private ITouchPluginHost _host;

		private NowPlayingControl NowPlayingUI;

		private ScriptViewControl ScriptViewUI;


		public void Release(ITouchPluginHost host)
		{
			this._host = host;
		}


		public void Initialize()
		{
			//<summary>
			// Dispather 内の処理
			//</summary>
			Application.Current.Dispatcher.Invoke( new Action( () => {
				this.NowPlayingUI = new NowPlayingControl();
				this._host.Register( this, "SecondBar", this.NowPlayingUI );
				this._host.NowPlayingChanged += this.OnNowPlayingChanged;
				this._host.NowPlayScriptChanged += this.OnNowPlayScriptChanged;
	
				this.NowPlayingUI.ShowNowPlayingRequest += new EventHandler( NowPlayingUI_ShowNowPlayingRequest);

				// info title control
				this.ScriptViewUI = new ScriptViewControl();
				this.ScriptViewUI.Visibility = Visibility.Hidden;
				this._host.Register( this, "Overlay", this.ScriptViewUI );
			}) );
		}

		private void NowPlayingUI_ShowNowPlayingRequest(Object sender, EventArgs e)
		{
			ScriptPlayInfo[] spis = this._host.GetCurrent(0);
			if ( spis != null ) {
				// The first entry's FixedLanguages sets the language order for every entry shown.
				this.ScriptViewUI.SetScript(spis, spis[0].FixedLanguages);
				this._host.ShowRegisterd(this, "Overlay", this.ScriptViewUI);
			}
		}



		public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results)
		{
			// Returns false for every message without looking at it.
			return false;
		}

		private void OnNowPlayingChanged(object sender, NowPlayingEventArgs e)
		{
			// 放送中かどうか
			bool isNowPlaying = e.LineIndexes.Contains(0);
			// 放送中なら最新のプレイ情報を取得する
			Script value = null;
			if ( isNowPlaying ) {
				ScriptPlayInfo[] infos = this._host.GetCurrent(0);
				if ( infos != null ) {
					// If GetCurrent returns null, value stays null and the line is shown as
					// not playing.
					value = infos[0].FixedScript;
				}
			}
			else {
				this.ScriptViewUI.ScrollToTop();
			}
			// The flag is false when no play info came back, so the control is never given a null
			// script to show as playing.
			this.NowPlayingUI.NowPlayingSetting(isNowPlaying && value != null, value);
		}

		/// <summary>
		/// 現在放送中または過去に放送されたスクリプトが変更された時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNowPlayScriptChanged(object sender, NowPlayingEventArgs e)
		{
			// 放送中かどうか
			bool isNowPlaying = e.LineIndexes.Contains(0);
			// 放送中なら最新のプレイ情報を取得する
			Script value = null;
			if ( isNowPlaying ) {
				// Unlike OnNowPlayingChanged, this reads GetNowPlaying and updates only the bar's
				// texts, leaving its visibility unchanged.
				ScriptPlayInfo[] infos = this._host.GetNowPlaying(0);
				if ( infos != null ) {
					value = infos[0].FixedScript;
				}
			}
			this.NowPlayingUI.NowPlayScriptChangeSetting(isNowPlaying && value != null, value);
		}
	}
}
