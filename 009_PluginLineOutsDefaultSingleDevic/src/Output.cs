/*
 * Plays queued script groups on one audio line. A worker thread turns each script into a single
 * sample provider and publishes it in _unit, then blocks on _unitDone until Read, on the device
 * thread, has read it through. The two threads share only volatile fields, the reset event and the
 * lock. Cancel empties the queue and sets flags that both sides check. Release supplies the host
 * and line index, which GetSound, Speak and OutputSoundFiles rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Scripting;

namespace Plugin.LineOuts.DefaultSingleDevice
{
	/// <summary>
	/// 回線出力(既定のデバイス1台)。キューに積まれたスクリプトを順に、ホストから受け取った音声で再生します。
	/// 再生スレッドがスクリプト1本分の音声を用意し、出力はそれをこのクラスのReadで読み出します。
	/// Readを呼ぶのはInitializeで作るWASAPIデバイスで、デバイスが無くてもキュー、順序、停止、音量、
	/// フェードアウトの処理は同じように動きます。
	/// </summary>
	public class Output : IOutput, ISampleProvider
	{
		private readonly TagList _tags;
		private readonly object _lock = new object();
		private readonly PlayQueue _queue = new PlayQueue();
		/// <summary>キューまたは再生中のスクリプト群(先頭のGuid)</summary>
		private readonly HashSet<Guid> _queued = new HashSet<Guid>();
		/// <summary>
		/// Set by Read when the published unit runs out; reset by PlayUnit before each new unit.
		/// </summary>
		private readonly AutoResetEvent _unitDone = new AutoResetEvent(false);

		private IOutputHost _host;
		private int _lineIndex;
		private bool _isInitialized;
		private IWavePlayer _player;
		private Thread _worker;
		private WaveFormat _waveFormat;

		/// <summary>Readが読み出している再生単位(スクリプト1本分、または無音)</summary>
		private volatile ISampleProvider _unit;
		/// <summary>
		/// Set only by an immediate Cancel; Run clears it when the next group starts, so an old
		/// cancel never affects a new group.
		/// </summary>
		private volatile bool _cancelNow;
		/// <summary>
		/// Lets the script now playing finish and skips the rest of its group.
		/// </summary>
		private volatile bool _stopAfterScript;
		/// <summary>
		/// TickCount at the immediate cancel; PlayUnit uses it to give up waiting.
		/// </summary>
		private int _cancelTick;
		/// <summary>
		/// Read lowers this from 1 during a fade; Run resets it to 1 for each group.
		/// </summary>
		private float _fadeGain = 1.0f;
		/// <summary>
		/// Kept across Read calls so the tone's sine wave stays continuous between device buffers.
		/// </summary>
		private double _tonePhase;
		private float _volume = 1.0f;

		public Output()
		{
			_tags = new TagList(new[] { GetType().FullName });
		}

		#region 設定
		public int SampleRate { get; set; }
		/// <summary>ホストに要求する音声のチャンネル数</summary>
		public int SourceChannels { get; set; }
		/// <summary>デバイスへ出すチャンネル数</summary>
		public int OutputChannels { get; set; }
		public AudioClientShareMode ShareMode { get; set; }
		/// <summary>デバイスの遅延(ミリ秒)</summary>
		public int Latency { get; set; }
		/// <summary>停止時のフェードアウト時間(ミリ秒)</summary>
		public double FadeOutDuration { get; set; }
		/// <summary>偽なら停止で即座に音を切ります。</summary>
		public bool EnableFadeOut { get; set; }
		/// <summary>付加音を鳴らしてから再生を始めるまでの待ち(ミリ秒)</summary>
		public int StartPlayWaitMilliSecondsWithAdditionalTone { get; set; }
		public int FrequencyOfAdditionalTone { get; set; }
		/// <summary>付加音の振幅(0～1、0で付加音なし)</summary>
		public double PowerOfAdditionalTone { get; set; }
		/// <summary>振幅がこの値(％)未満の箇所に付加音を重ねます。</summary>
		public int ThresholdOfAdditionalTone { get; set; }
		/// <summary>音声名→音声ファイル</summary>
		public Dictionary<string, List<string>> SoundFiles { get; set; }
		/// <summary>音声名→その音声を前に鳴らすスクリプトのキー</summary>
		public Dictionary<string, List<string>> PrePlay { get; set; }
		/// <summary>音声名→その音声を後に鳴らすスクリプトのキー</summary>
		public Dictionary<string, List<string>> PostPlay { get; set; }
		#endregion

		/// <summary>
		/// 音量(0～1)。範囲外は丸め、値が変わればVolumeChangedを出します。再生中の音にもすぐ効きます。
		/// </summary>
		public float Volume
		{
			get { return _volume; }
			set
			{
				// Out-of-range values are clamped, for example 1.5 to 1 and -0.2 to 0; an
				// unchanged value raises no event.
				var v = Math.Max(0.0f, Math.Min(1.0f, value));
				if (v == _volume) return;
				_volume = v;
				VolumeChanged?.Invoke(this, new GenericEventArgs<float>(v));
			}
		}

		public event EventHandler<GenericEventArgs<float>> VolumeChanged;

		/// <summary>
		/// 時刻の変更を知らせます。フェードアウトは時刻でなく読み出したサンプル数で進むので、時刻が飛んでも
		/// 音量は変わりません。
		/// </summary>
		public void IgnoreTimeNext()
		{
		}

		#region IOutput
		public event ScriptPlayEventHandler ScriptPlayStart;
		public event ScriptPlayEventHandler ScriptPlayEnd;
		public event ScriptPlayEventHandler ScriptPlayChange;
		public event LanguageQueryEventHandler LanguageSetBeforePlay;

		public bool IsInitialized
		{
			get { return _isInitialized; }
		}

		public bool IsBusy
		{
			// Non-null while a worker thread is running; Run clears it under the same lock when
			// the queue empties.
			get { lock (_lock) { return _worker != null; } }
		}

		public void Release(int lineIndex, IOutputHost hostProxy)
		{
			_lineIndex = lineIndex;
			_host = hostProxy;
		}

		/// <summary>
		/// 既定の再生デバイスをWASAPIで開き、この出力を鳴らし続けます。
		/// </summary>
		public void Initialize()
		{
			try
			{
				// If opening the device fails, the error is only logged and _player stays null;
				// _isInitialized is set either way.
				var player = new WasapiOut(ShareMode, Latency);
				// The device reads this float provider through a 16-bit converter.
				player.Init(new SampleToWaveProvider16(this));
				player.Play();
				_player = player;
			}
			catch (Exception ex)
			{
				try
				{
					throw new SoundDeviceException(LogLevel.Error, 200200, string.Format("回線{0}の再生デバイスを開けませんでした。", _lineIndex), ex);
				}
				catch (BaseException e)
				{
					Log.WriteException(e);
				}
			}
			_isInitialized = true;
		}

		/// <summary>
		/// スクリプト群をキューの末尾に積みます。同じスクリプト群がキューか再生中にあればfalseを返します。
		/// </summary>
		public bool AddQueue(ScriptPlayInfo[] spi)
		{
			if (spi == null || spi.Length == 0) return false;
			lock (_lock)
			{
				// The group's first Guid identifies it; HashSet.Add returns false for a group
				// already queued or playing.
				if (!_queued.Add(spi[0].Guid)) return false;
				_queue.Enqueue(spi);
				// A thread starts only if none exists. Because Run clears _worker under this lock,
				// a newly queued group is either picked up by the running thread or gets a new
				// one.
				if (_worker == null)
				{
					_worker = new Thread(Run) { IsBackground = true, Name = GetType().FullName };
					_worker.Start();
				}
			}
			return true;
		}

		/// <summary>
		/// キューに待つスクリプト群を取り消します。LastStopBehaviorは再生中のスクリプトを最後まで鳴らしてから、
		/// それ以外は今すぐ(EnableFadeOutならフェードアウトして)止めます。
		/// </summary>
		public void Cancel(OutputCancelMode mode)
		{
			var canceled = new List<ScriptPlayInfo[]>();
			lock (_lock)
			{
				while (_queue.Count > 0)
				{
					var spis = _queue.Dequeue();
					_queued.Remove(spis[0].Guid);
					// Each script in a removed group gets a Canceled history entry; ScriptPlayEnd
					// is raised after the lock is released.
					foreach (var s in spis) s.AddHistory(ScriptPlayResult.Canceled);
					canceled.Add(spis);
				}
				// LastStopBehavior never cuts the sound. Other modes set the immediate flag, but
				// only when a worker is running.
				if (mode == OutputCancelMode.LastStopBehavior)
				{
					_stopAfterScript = true;
				}
				else if (_worker != null)
				{
					// The tick is stored before the flag so that PlayUnit measures its timeout
					// from the cancel.
					_cancelTick = Environment.TickCount;
					_cancelNow = true;
				}
			}
			foreach (var spis in canceled)
			{
				ScriptPlayEnd?.Invoke(this, new ScriptPlayEventArgs(spis));
			}
		}

		/// <summary>
		/// 書き出しモード: 選ばれた言語の音声合成を parameters["folderpath"] のフォルダにファイルとして作らせ、
		/// 1件ごとに (パス, 言語, 文, 新規に作ったか) を cbkAction に渡します。
		/// </summary>
		public void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError)
		{
			string folder = null;
			// If parameters is null or has no folderpath, folder stays null.
			parameters?.TryGetValue("folderpath", out folder);
			// Only language sets whose language is in FixedLanguages are synthesised. Text prefers
			// Xml over Text, and the callback forwards only results that have a path.
			foreach (var langset in spi.FixedScript.SubItems.OfType<LanguageSet>().Where(ls => spi.FixedLanguages.Contains(ls.Language)))
			{
				foreach (var tts in langset.EnumDescendants().OfType<Tts>())
				{
					var text = tts.Xml ?? tts.Text;
					if (string.IsNullOrEmpty(text)) continue;
					var lang = tts.Language ?? langset.Language;
					_host.SpeakText(lang, tts.Talker ?? langset.Talker, text, tts.FutureParams, folder, (key, path, spoken, created) =>
					{
						if (path != null) cbkAction?.Invoke(path, lang, spoken, created);
					});
				}
			}
		}
		#endregion

		#region 再生スレッド
		private void Run()
		{
			while (true)
			{
				ScriptPlayInfo[] spis;
				lock (_lock)
				{
					// Checked and cleared under the lock, so AddQueue sees no worker once this
					// thread is leaving.
					if (_queue.Count == 0)
					{
						_worker = null;
						return;
					}
					spis = _queue.Dequeue();
					_cancelNow = false;
					_stopAfterScript = false;
					_fadeGain = 1.0f;
				}
				try
				{
					PlayGroup(spis);
				}
				catch (Exception ex)
				{
					try
					{
						throw new UnknownException(LogLevel.Error, 200201, string.Format("回線{0}の再生中にエラーが発生しました。", _lineIndex), ex);
					}
					catch (BaseException e)
					{
						Log.WriteException(e);
					}
				}
				finally
				{
					// The Guid is released even when PlayGroup throws, so the same group can be
					// queued again; ScriptPlayEnd is raised afterwards.
					lock (_lock) { _queued.Remove(spis[0].Guid); }
				}
				ScriptPlayEnd?.Invoke(this, new ScriptPlayEventArgs(spis));
			}
		}

		private void PlayGroup(ScriptPlayInfo[] spis)
		{
			ScriptPlayStart?.Invoke(this, new ScriptPlayEventArgs(spis));
			// Read adds the tone to samples below the threshold, so this leading silence carries
			// the tone alone before the first script.
			if (PowerOfAdditionalTone > 0 && StartPlayWaitMilliSecondsWithAdditionalTone > 0)
			{
				PlayUnit(CreateSilence(StartPlayWaitMilliSecondsWithAdditionalTone));
			}
			for (int i = 0; i < spis.Length; i++)
			{
				var spi = spis[i];
				// An immediate cancel skips every remaining script. A stop-after-script lets the
				// current script finish and skips later ones; index 0 is never skipped by it
				// because Run clears the flag at the group's start.
				if (_cancelNow || (_stopAfterScript && i > 0))
				{
					spi.AddHistory(ScriptPlayResult.Canceled);
					continue;
				}
				ScriptPlayChange?.Invoke(this, new ScriptPlayEventArgs(spi));
				PlayScript(spi);
				// Interval silence goes only between scripts, never after the last one or once a
				// stop-after-script is pending.
				if (i < spis.Length - 1 && spi.ScriptIntervalMilliseconds > 0 && !_stopAfterScript)
				{
					PlayUnit(CreateSilence(spi.ScriptIntervalMilliseconds));
				}
			}
		}

		/// <summary>
		/// 前に鳴らす音、選ばれた言語の言語セット、後に鳴らす音をつないで1本の再生単位にして鳴らし、
		/// 結果(開始・終了時刻、鳴らした言語)を履歴に残します。
		/// </summary>
		private void PlayScript(ScriptPlayInfo spi)
		{
			var start = DateTime.Now;
			var languages = new List<string>();
			var readers = new List<IDisposable>();
			var result = ScriptPlayResult.Complete;
			try
			{
				var parts = new List<ISampleProvider>();
				bool missing = false;
				// The unit is built in order: pre-play files, then the script's sub items, then
				// post-play files.
				AddSoundFiles(parts, PrePlay, spi.FixedScript.Key, readers);
				foreach (var item in spi.FixedScript.SubItems)
				{
					var langset = item as LanguageSet;
					if (langset == null)
					{
						// Items outside a language set use the script's own language and talker.
						AddItems(parts, new[] { item }, spi.FixedScript.Language, spi.FixedScript.Talker, readers, ref missing);
						continue;
					}
					if (!spi.FixedLanguages.Contains(langset.Language)) continue;
					var query = new LanguageQueryEventArgs(spi.LineIndex, langset.Language);
					LanguageSetBeforePlay?.Invoke(this, query);
					// A LanguageSetBeforePlay handler can skip this language set; skipped sets are
					// not recorded in Languages.
					if (query.Cancel) continue;
					languages.Add(langset.Language);
					AddItems(parts, langset.SubItems, langset.Language, langset.Talker, readers, ref missing);
				}
				AddSoundFiles(parts, PostPlay, spi.FixedScript.Key, readers);
				// With no parts nothing plays, and the result stays Complete or PromptNotFound.
				if (parts.Count > 0)
				{
					PlayUnit(new ConcatenatingSampleProvider(parts));
				}
				if (missing) result = ScriptPlayResult.PromptNotFound;
			}
			catch (Exception ex)
			{
				result = ScriptPlayResult.PlayerError;
				try
				{
					throw new UnknownException(LogLevel.Error, 200202, string.Format("スクリプト「{0}」を再生できませんでした。", spi.FixedScript.Key), ex);
				}
				catch (BaseException e)
				{
					Log.WriteException(e);
				}
			}
			finally
			{
				// Safe to dispose here because PlayUnit has already returned, meaning the unit was
				// fully read or abandoned.
				readers.ForEach(r => r.Dispose());
			}
			// An immediate cancel overrides any other result.
			if (_cancelNow) result = ScriptPlayResult.Canceled;
			spi.PlayCount++;
			// キューが積んだ履歴(Enqueued)をこの再生の結果にします(履歴の記録は先頭の履歴に開始時刻があるものだけを書きます)。
			var played = spi.CurrentResult;
			played.Result = result;
			played.Start = start;
			played.End = DateTime.Now;
			played.Languages = languages.ToArray();
		}

		private void AddItems(List<ISampleProvider> parts, IEnumerable<TreeBase> items, string language, string talker, List<IDisposable> readers, ref bool missing)
		{
			foreach (var item in items)
			{
				if (item is Prompt)
				{
					var prompt = (Prompt)item;
					// Control prompts produce no sound.
					if (prompt.Type == PromptType.Control) continue;
					var sound = GetSound(prompt.ResolvedKey);
					if (sound == null)
					{
						missing = true;
						Log.WriteEntry(_tags["AddItems"], string.Format("プロンプト「{0}」の音声がありません。", prompt.Key), LogLevel.Warning);
					}
					else parts.Add(sound);
				}
				else if (item is Tts)
				{
					var tts = (Tts)item;
					var text = tts.Xml ?? tts.Text;
					if (string.IsNullOrEmpty(text)) continue;
					// A Tts item's own language and talker win over those of its enclosing item.
					var path = Speak(tts.Language ?? language, tts.Talker ?? talker, text, tts.FutureParams);
					if (path == null)
					{
						missing = true;
						continue;
					}
					var reader = new AudioFileReader(path);
					readers.Add(reader);
					parts.Add(ToLine(reader));
				}
				else if (item is Silence)
				{
					parts.Add(CreateSilence(((Silence)item).Duration));
				}
				else if (item is VariablePrompt)
				{
					// Variable prompts are expanded to their real prompts with the same language
					// and talker.
					AddItems(parts, ((VariablePrompt)item).RealPrompts, language, talker, readers, ref missing);
				}
				else if (item is Block)
				{
					// A block may override the language and talker for its own sub items.
					AddItems(parts, ((Block)item).SubItems, item.Language ?? language, item.Talker ?? talker, readers, ref missing);
				}
				else if (item is Condition)
				{
					AddItems(parts, ((Condition)item).SubItems, language, talker, readers, ref missing);
				}
			}
		}

		/// <summary>
		/// 設定の音声名のうち、このスクリプトのキーを挙げているものの音声ファイルを足します。
		/// 相対パスはプラグインのフォルダから見ます。
		/// </summary>
		private void AddSoundFiles(List<ISampleProvider> parts, Dictionary<string, List<string>> place, string scriptKey, List<IDisposable> readers)
		{
			if (place == null || SoundFiles == null) return;
			var folder = Path.GetDirectoryName(typeof(Output).Assembly.Location);
			// place maps a sound name to script keys. For example, PrePlay {chime: [A]} with
			// SoundFiles {chime: [chime.wav]} plays the plugin folder's chime.wav before script A.
			foreach (var pair in place.Where(p => p.Value.Contains(scriptKey)))
			{
				List<string> files;
				if (!SoundFiles.TryGetValue(pair.Key, out files)) continue;
				foreach (var file in files)
				{
					var reader = new AudioFileReader(Path.Combine(folder, file));
					readers.Add(reader);
					parts.Add(ToLine(reader));
				}
			}
		}

		/// <summary>
		/// ホストに音声を要求し、受け取ったWAVを出力の形式にします。無ければnull。
		/// </summary>
		private ISampleProvider GetSound(string key)
		{
			// Both calls pass SampleRate and SourceChannels; ToLine then converts the channels to
			// OutputChannels.
			if (string.IsNullOrEmpty(key) || !_host.RequestSound(key, SampleRate, SourceChannels)) return null;
			var data = _host.GetSound(key, SampleRate, SourceChannels);
			if (data == null || data.Length == 0) return null;
			return ToLine(new WaveFileReader(new MemoryStream(data)).ToSampleProvider());
		}

		/// <summary>
		/// ホストに音声合成させ、できたファイルのパスを返します。できなければnull。
		/// </summary>
		private string Speak(string language, string talker, string text, Dictionary<string, string> addparams)
		{
			string file = null;
			var done = new ManualResetEvent(false);
			// The host answers through a callback, so this polls every 100 ms and returns null as
			// soon as an immediate cancel is set.
			_host.SpeakText(language, talker, text, addparams, null, (key, path, spoken, success) =>
			{
				file = path;
				done.Set();
			});
			while (!done.WaitOne(100))
			{
				if (_cancelNow) return null;
			}
			// A path counts only if the file actually exists.
			return (file != null && File.Exists(file)) ? file : null;
		}

		/// <summary>
		/// サンプリング周波数とチャンネル数を出力に合わせます。
		/// </summary>
		private ISampleProvider ToLine(ISampleProvider source)
		{
			if (source.WaveFormat.SampleRate != SampleRate)
			{
				source = new WdlResamplingSampleProvider(source, SampleRate);
			}
			// Only mono-to-stereo and stereo-to-mono are converted; any other channel count passes
			// through unchanged.
			if (source.WaveFormat.Channels == 1 && OutputChannels == 2)
			{
				source = new MonoToStereoSampleProvider(source);
			}
			else if (source.WaveFormat.Channels == 2 && OutputChannels == 1)
			{
				source = new StereoToMonoSampleProvider(source);
			}
			return source;
		}

		private ISampleProvider CreateSilence(int milliseconds)
		{
			// Silence in the output format, cut to the requested length by Take.
			return new SilenceProvider(WaveFormat).ToSampleProvider().Take(TimeSpan.FromMilliseconds(milliseconds));
		}

		/// <summary>
		/// 再生単位をReadに渡し、読み終わるまで待ちます。今すぐの停止で誰も読まないときは、フェードアウト時間の後に
		/// 待つのをやめます。
		/// </summary>
		private void PlayUnit(ISampleProvider unit)
		{
			if (_cancelNow) return;
			// Reset before publishing the unit so that a signal left over from an earlier unit
			// cannot end this wait.
			_unitDone.Reset();
			_unit = unit;
			while (!_unitDone.WaitOne(50))
			{
				// If nothing reads the unit after an immediate cancel, the wait ends
				// FadeOutDuration plus 1000 ms after the cancel; a 500 ms fade gives up after 1.5
				// s.
				if (_cancelNow && Environment.TickCount - _cancelTick > FadeOutDuration + 1000)
				{
					_unit = null;
					return;
				}
			}
		}
		#endregion

		#region ISampleProvider (デバイスが読む)
		public WaveFormat WaveFormat
		{
			// Created on first use from SampleRate and OutputChannels; later changes to those
			// settings do not affect it.
			get { return _waveFormat ?? (_waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, OutputChannels)); }
		}

		/// <summary>
		/// 再生中の単位を読み、付加音、停止のフェードアウト、音量をかけます。鳴らすものが無いときは無音で埋め、
		/// いつもcountを返します。
		/// </summary>
		public int Read(float[] buffer, int offset, int count)
		{
			var unit = _unit;
			int read = 0;
			if (unit != null)
			{
				// An immediate cancel without fade reads nothing, so read stays 0 and the unit
				// ends at once.
				if (!(_cancelNow && !EnableFadeOut))
				{
					read = unit.Read(buffer, offset, count);
				}
				AddTone(buffer, offset, read);
				if (_cancelNow)
				{
					// Gain falls by this amount per frame. For example, 500 ms at 48000 Hz gives
					// 1/24000, reaching 0 after 24000 frames, or 0.5 s.
					float step = (float)(1000.0 / (Math.Max(1.0, FadeOutDuration) * SampleRate));
					int channels = WaveFormat.Channels;
					for (int n = 0; n < read; n++)
					{
						if (n % channels == 0) _fadeGain -= step;
						if (_fadeGain <= 0)
						{
							// Cut back to a frame boundary so every channel of the last frame is
							// dropped together.
							read = n - n % channels;
							break;
						}
						buffer[offset + n] *= _fadeGain;
					}
				}
				// A short read means the unit ran out or the fade finished, so the worker is
				// released.
				if (read < count)
				{
					_unit = null;
					_unitDone.Set();
				}
			}
			// The rest of the buffer is zeroed and count is always returned, so the device never
			// sees the stream end.
			Array.Clear(buffer, offset + read, count - read);
			// Volume applies last, to tone and silence as well, so a change takes effect on the
			// next buffer.
			float volume = _volume;
			for (int n = 0; n < count; n++)
			{
				buffer[offset + n] *= volume;
			}
			return count;
		}

		private void AddTone(float[] buffer, int offset, int count)
		{
			if (PowerOfAdditionalTone <= 0) return;
			int channels = WaveFormat.Channels;
			float threshold = ThresholdOfAdditionalTone / 100.0f;
			// Phase step per frame; for example, 1000 Hz at 48000 Hz gives about 0.131 rad.
			double delta = 2 * Math.PI * FrequencyOfAdditionalTone / SampleRate;
			for (int n = 0; n < count; n += channels)
			{
				float tone = (float)(PowerOfAdditionalTone * Math.Sin(_tonePhase));
				_tonePhase = (_tonePhase + delta) % (2 * Math.PI);
				for (int c = n; c < n + channels && c < count; c++)
				{
					// A threshold of 10 adds the tone only where a sample's magnitude is below
					// 0.1.
					if (Math.Abs(buffer[offset + c]) < threshold) buffer[offset + c] += tone;
				}
			}
		}
		#endregion

		public void Dispose()
		{
			// Clears the queue and cuts any sound before the device is stopped and released.
			Cancel(OutputCancelMode.Immediate);
			if (_player != null)
			{
				_player.Stop();
				_player.Dispose();
				_player = null;
			}
		}
	}
}
