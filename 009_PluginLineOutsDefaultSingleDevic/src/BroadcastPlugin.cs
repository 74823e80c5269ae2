/*
 * Builds the audio output from saved settings and hands it to the host. It then keeps volume and
 * fade-out in step across the output, the settings, remote clients and the "fadeout" pub/sub
 * channel, and watches clock ticks for jumps in system time. The output is created in
 * RegisterRequest, and the remote handlers, Receive and ClockTick all dereference it, so they rely
 * on that call having run first. Settings changed through these paths are written to disk only in
 * Close.
 */
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Common;
using IXTERIX.Events;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;
using IXTERIX.PubSub;

namespace Plugin.LineOuts.DefaultSingleDevice
{
	/// <summary>
	/// プラグインのエントリクラス
	/// </summary>
	public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IOutputSupport, IRemotingServer, IClockSupport, ISubscriber<bool>, IPublishSource<bool>
	{
		private IBroadcastPluginHost _host;
		/// <summary>
		/// Null until Release(IRemotingServerHost) runs; volume broadcasts are skipped while it is
		/// null.
		/// </summary>
		private IRemotingServerHost _remoteHost;
		/// <summary>
		/// Publisher handle returned when this plugin joins the "fadeout" channel as a subscriber.
		/// </summary>
		private IPublisher<bool> _fadeoutPub;

		private bool _isInitialized;
		private Output _output; //出力
		private readonly TagList _tags;
		/// <summary>
		/// Signal time of the previous tick; null before the first tick, so that tick only records
		/// a baseline.
		/// </summary>
		private DateTime? _lastClock;

		/// <summary>
		/// プラグイン初期化処理
		/// </summary>
		public BroadcastPlugin()
		{
			// Tag list keyed by this type's full name; ClockTick looks up its log event name here.
			_tags = new TagList(new[] { GetType().FullName });
		}

		/// <summary>
		/// 初期化済みフラグを返します。
		/// </summary>
		public bool IsInitialized
		{
			get { return _isInitialized; }
		}

		/// <summary>
		/// 停止中も動作するかどうか(画面操作しない常設プラグイン)真なら起動終了アプリケーション
		/// 時に強制終了(Closeを呼ばない)します。
		/// </summary>
		public bool Allways
		{
			get { return false; }
		}

		/// <summary>
		/// ホストから参照を受け取ります。
		/// </summary>
		/// <param name="host"></param>
		public void Release(IBroadcastPluginHost host)
		{
			_host = host;
		}

		/// <summary>
		/// 初期化前に実行
		/// Prepare->RegisterRequest->Initialize->RegisterPramsRequest->Activateの順で処理が行われます。
		/// </summary>
		public void Prepare()
		{
		}

		/// <summary>
		/// プラグインを初期化して使用可能な状態にします。
		/// </summary>
		public void Initialize()
		{
			_isInitialized = true;
			// Joins "fadeout" both as a source, with GetValue answering, and as a subscriber, with
			// Receive handling; the casts choose the Join overload because this class implements
			// both interfaces.
			PubSubCenter.Join("fadeout", (IPublishSource<bool>)this);
			_fadeoutPub = PubSubCenter.Join("fadeout", (ISubscriber<bool>)this);
		}

		/// <summary>
		/// サービスの提供を要求され、指定のレジストリに自身が持つサービスの提供物を渡します。
		/// </summary>
		/// <param name="registry"></param>
		public void RegisterRequest(List<IOutput> registry)
		{
			_output = new Output()
			{
				SampleRate = Settings.Sapmling.Value, SourceChannels = Settings.SourceChannels.Value, OutputChannels = Settings.OutputChannels.Value,
				ShareMode = Settings.ShareMode.Value, Latency = Settings.Latency.Value, FadeOutDuration = Settings.FadeOutDuration.Value,
				EnableFadeOut = Settings.EnableFadeOut.Value,
				StartPlayWaitMilliSecondsWithAdditionalTone = Settings.StartPlayWaitMilliSecondsWithAdditionalTone.Value,
				FrequencyOfAdditionalTone = Settings.FrequencyOfAdditionalTone.Value,
				PowerOfAdditionalTone = Settings.PowerOfAdditionalTone.Value,
				ThresholdOfAdditionalTone = Settings.ThresholdOfAdditionalTone.Value,
				SoundFiles = Settings.SoundFiles.Value,
				PrePlay = Settings.PrePlay.Value,
				PostPlay = Settings.PostPlay.Value
			};

			// A negative wait falls back to 500 ms, while 0 is kept.
			if (_output.StartPlayWaitMilliSecondsWithAdditionalTone < 0)
			{
				_output.StartPlayWaitMilliSecondsWithAdditionalTone = 500;
			}
			// Out-of-range frequencies, for example -5 or 25000, become 20000.
			if (_output.FrequencyOfAdditionalTone < 0 || _output.FrequencyOfAdditionalTone > 20000)
			{
				_output.FrequencyOfAdditionalTone = 20000;
			}

			// Power must lie in 0..1; 1.5 becomes 0.0, so the additional tone gets no power.
			if (_output.PowerOfAdditionalTone < 0 || _output.PowerOfAdditionalTone > 1)
			{
				_output.PowerOfAdditionalTone = 0.0d;
			}

			// Threshold must lie in 1..100; 0 or 101 becomes 1.
			if (_output.ThresholdOfAdditionalTone < 1 || _output.ThresholdOfAdditionalTone > 100)
			{
				_output.ThresholdOfAdditionalTone = 1;
			}

			//排他モードの場合のみ音量を復元
			if (Settings.ShareMode.Value == AudioClientShareMode.Exclusive)
			{
				// The setting holds an integer percent, so 75 becomes 0.75f; in shared mode the
				// output keeps its own starting volume.
				_output.Volume = Settings.Volume.Value / 100.0f;
			}
			registry.Add(_output);

			// Subscribed after the initial volume is assigned, so that assignment does not trigger
			// a save or a broadcast from this handler.
			_output.VolumeChanged += Output_VolumeChanged;
		}

		//音量変更(排他モードの時のみ音量を保存する)
		private void Output_VolumeChanged(object sender, GenericEventArgs<float> e)
		{
			if (Settings.ShareMode.Value == AudioClientShareMode.Exclusive)
			{
				// Converts back to a percent with rounding, for example 0.756f gives
				// Math.Round(75.6) = 76.
				Settings.Volume.Value = (int)Math.Round(e.Data * 100.0f);
			}

			// Clients receive the Volume message as the 4-byte float from BitConverter, in this machine's
			// byte order; this matches the reply to a volume query in OnRemoteCommand.
			using (MemoryStream stm = new MemoryStream())
			{
				stm.Write(BitConverter.GetBytes(e.Data), 0, 4);
				// Sent to every connected client, not just the one that made the change.
				_remoteHost?.SendBinaryToAll(this, (int)MessageCode.Volume, stm.ToArray());
			}
		}

		/// <summary>
		/// 初期化済みのプラグインを有効にします、戻りはありません。画面操作する場合は、ここからアクティブ
		/// にします。
		/// </summary>
		public void Activate()
		{
		}

		/// <summary>
		/// アプリケーション終了時にプラグインはCloseを呼ばれるので設定を保存し終了できる準備をします。
		/// プラグインが終了していい状態の時はtrueを返します。戻り値にfalseを返した場合、終了に失敗し
		/// た場合等アプリケーションを強制終了(taskkill)*します。
		/// </summary>
		/// <returns></returns>
		public bool Close()
		{
			// Writes settings only when something differs from the loaded values, which covers
			// volume and fade-out changes made at runtime.
			if (Settings.ExistChangedFromInitial())
			{
				Settings.SaveSetting();
			}

			return true;
		}

		/// <summary>
		/// 他のプラグインからのメッセージを受け取ります、
		/// resultsにデータを入れると結果が返ります、
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="message"></param>
		/// <param name="data"></param>
		/// <param name="results"></param>
		/// <returns></returns>
		public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
		{
			// Handles no inter-plugin messages and adds nothing to results.
			return false;
		}

		/// <summary>
		/// ホストからの参照を受け取ります。
		/// </summary>
		/// <param name="remotingHost"></param>
		public void Release(IRemotingServerHost remotingHost)
		{
			_remoteHost = remotingHost;
		}

		/// <summary>
		/// サーバークラスから発生
		/// </summary>
		/// <param name="e"></param>
		public void OnClientAccept(ServerEventArgs e)
		{
		}

		/// <summary>
		/// サーバークラスから発生
		/// </summary>
		/// <param name="e"></param>
		public void OnClientDisconnected(ServerEventArgs e)
		{
		}

		/// <summary>
		/// バイナリ以外のコマンド受け取り
		/// </summary>
		/// <param name="e"></param>
		protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
		{
			// Only Volume is answered, and only to the requesting client, with the current volume
			// as a 4-byte float; other codes are ignored.
			switch (e.Message)
			{
				case (int)MessageCode.Volume:
					{
						using (MemoryStream stm = new MemoryStream())
						{
							stm.Write(BitConverter.GetBytes(_output.Volume), 0, 4);
							e.Client.SendBinary(RemotingId, (int)MessageCode.Volume, stm.ToArray());
						}
					}
					break;
			}
		}

		/// <summary>
		/// バイナリ受け取り
		/// </summary>
		/// <param name="e"></param>
		protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
		{
			switch (e.Message)
			{
				case (int)MessageCode.Volume:
					{
						// Reads a float from bytes 0..3 in this machine's byte order, the same
						// layout this plugin sends.
						_output.Volume = BitConverter.ToSingle(e.Data, 0);
					}
					break;
				case (int)MessageCode.FadeOut:
					{
						// Only the first byte is read, and any nonzero value means true; both the
						// persisted setting and the live output are updated.
						bool val = BitConverter.ToBoolean(e.Data, 0);
						Settings.EnableFadeOut.Value = val;
						_output.EnableFadeOut = val;
					}
					break;
			}
		}

		/// <summary>
		/// fadeoutキーの受け取り
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Receive(string key, bool value)
		{
			switch (key)
			{
				// Same effect as the remote FadeOut command: the setting and the output change
				// together.
				case "fadeout":
					{
						bool val = value;
						Settings.EnableFadeOut.Value = val;
						_output.EnableFadeOut = val;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// fadeoutキーの現在値の取得
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool GetValue(string key)
		{
			// The key is ignored; the fade-out setting is returned for any key.
			return Settings.EnableFadeOut.Value;
		}

		/// <summary>
		/// 出力のタイマーに合わせる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ClockTick(object sender, TickEventArgs e)
		{
			string eventname = _tags[nameof(ClockTick)];
			if (_lastClock.HasValue)
			{
				// The next tick is expected one second after the last. For example, with the last
				// tick at 10:00:00 and this one at 10:00:45, the expected time is 10:00:01 and the
				// gap is 44 s, which is over 30; a tick at 10:00:01.2 differs by only 0.2 s.
				if (Math.Abs(e.SignalTime.Subtract(_lastClock.Value.AddSeconds(1)).TotalSeconds) > 30)
				{   //30秒以上乖離が有った場合、時刻補正があったものとみなし、ログを出してからフェードイン/アウト時刻判定を無効化し、固定時間(3秒)音量調整を行わない。
					_output.IgnoreTimeNext();
					Log.WriteEntry(eventname, "OS時刻変更操作のため想定時刻より±30秒以上乖離。",
						LogLevel.Warning,
						new[] {
								 "lastclock", _lastClock.Value.ToString("yyyy/MM/dd HH:mm:ss.fff") ,
								 "clock", e.SignalTime.ToString("yyyy/MM/dd HH:mm:ss.fff") ,
						}.ArrayToDictionaly());
				}
			}
			// Updated on every tick, including after a jump, so the new time becomes the baseline
			// and a single jump logs one warning.
			_lastClock = e.SignalTime;
		}
	}
}
