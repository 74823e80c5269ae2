/*
 * Maps sound files under the configured folders to dotted keys and serves them as 16-bit PCM WAV
 * bytes at whatever sample rate and channel count the caller asks for. The file map is built
 * lazily on first use and rebuilt on each minute tick, which also drops every converted sound.
 * Converted bytes are cached per key, rate and channel combination. GetSound checks the cache and
 * the map under one lock, converts outside it, then stores the result. Clients that send a data
 * request get the relative file paths back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTERIX.Events;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using NAudio.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace IXTERIX.Broadcasting.SoundCache
{
    /// <summary>
    /// 音声フォルダにある音声ファイルを、プロンプトセレクタと同じキー（フォルダからの相対パスの区切りを "." にし、
    /// 拡張子を除いたもの）で引けるようにし、出力の要求する形式（16bit PCM、サンプリング周波数、チャンネル数）の
    /// WAVにして保持します。一覧は毎分作り直し、そのとき変換済みの音声も捨てます。
    /// 要求したクライアントにはファイルの一覧を返します。
    /// </summary>
    public class SoundCacheServer : IRemotingServer, IClockSupport
    {
        private const int Id = 15;
        private IRemotingServerHost _host;
        /// <summary>
        /// Maps each key to its full path, as built by Scan. Null until Files is first read, then
        /// replaced wholesale each minute.
        /// </summary>
        private Dictionary<string, string> _files;
        /// <summary>
        /// Keyed by "key|rate|channel". Cleared whenever the file map is rebuilt.
        /// </summary>
        private readonly Dictionary<string, byte[]> _sounds = new Dictionary<string, byte[]>();
        private readonly object _lock = new object();

        /// <summary>音声ファイルを探すフォルダ</summary>
        public string[] SoundFolders { get; set; }

        /// <summary>音声ファイルの拡張子</summary>
        public string[] SoundFileExtentions { get; set; }

        public int RemotingId
        {
            get { return Id; }
        }

        public bool Allways
        {
            get { return false; }
        }

        /// <summary>
        /// 各フォルダ以下の音声ファイル（フォルダからの相対パス）
        /// </summary>
        public string[] GetFiles()
        {
            // Example: root snd\ and file snd\jp\bell.wav give key jp.bell (7 characters) and
            // extension .wav (4), so the last 11 characters, jp\bell.wav, are returned. Reading
            // Files here can run the first scan while the lock is held.
            lock (_lock)
            {
                // キーは相対パスの区切りを "." にしただけなので、パスの末尾のキーと拡張子の長さが相対パスです
                return Files.Select(kvp => kvp.Value.Substring(kvp.Value.Length - kvp.Key.Length - Path.GetExtension(kvp.Value).Length)).ToArray();
            }
        }

        /// <summary>
        /// キーの音声を指定の形式にして保持します。音声ファイルが無い、または読めなければfalseです。
        /// </summary>
        public bool RequestSound(string key, int sampleRate, int channel)
        {
            // Converts and caches as a side effect and discards the bytes here. A later GetSound
            // with the same arguments then finds them in the cache until the next minute rebuild.
            return GetSound(key, sampleRate, channel) != null;
        }

        /// <summary>
        /// キーの音声を指定の形式のWAVファイルのバイト列で返します。無ければnullです。
        /// </summary>
        public byte[] GetSound(string key, int sampleRate, int channel)
        {
            string path;
            // Rate and channel are part of the cache key, so one file asked for at 8000 Hz mono
            // and at 16000 Hz mono is stored twice, as "bell|8000|1" and "bell|16000|1".
            string soundKey = string.Format("{0}|{1}|{2}", key, sampleRate, channel);
            lock (_lock)
            {
                byte[] sound;
                if (_sounds.TryGetValue(soundKey, out sound)) return sound;
                // A null key is rejected before the dictionary lookup, which would throw on null.
                if (key == null || !Files.TryGetValue(key, out path)) return null;
            }
            // Conversion runs without the lock, so slow decoding does not hold up other lookups.
            // If two calls convert the same key at once, the later store overwrites the earlier
            // one.
            try
            {
                var data = Convert(path, sampleRate, channel);
                lock (_lock)
                {
                    _sounds[soundKey] = data;
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any failure, including an unsupported extension thrown by Open, is logged as a
                // warning and returned as null. Nothing is cached, so the next request tries
                // again.
                Log.WriteEntry("SoundCacheServer.GetSound", string.Format("音声ファイル「{0}」を読めませんでした。{1}", path, ex.Message), LogLevel.Warning);
                return null;
            }
        }

        private Dictionary<string, string> Files
        {
            // Both readers, GetFiles and GetSound, hold _lock when they reach this.
            get { return _files ?? (_files = Scan()); }
        }

        private Dictionary<string, string> Scan()
        {
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Folders that do not exist are skipped. A null folder or extension list acts as
            // empty.
            foreach (var folder in (SoundFolders ?? new string[0]).Where(Directory.Exists))
            {
                // The root ends with exactly one separator, so the Substring below removes the
                // whole folder prefix and leaves no leading separator.
                var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    // Matching uses the lowercased extension, so only lowercase entries with the
                    // dot, such as ".wav", in SoundFileExtentions can match.
                    string ext = Path.GetExtension(file).ToLower();
                    if (!(SoundFileExtentions ?? new string[0]).Contains(ext)) continue;
                    // Separators become dots and the extension is dropped, so sub\chime.mp3
                    // becomes key sub.chime. The dictionary ignores case, so Sub.Chime and
                    // sub.chime count as one key.
                    string key = file.Substring(root.Length, file.Length - root.Length - ext.Length).Replace(Path.DirectorySeparatorChar, '.');
                    // 先に見つかったフォルダのものを使う
                    if (!files.ContainsKey(key)) files[key] = file;
                }
            }
            return files;
        }

        /// <summary>
        /// 音声ファイルを読み、指定のサンプリング周波数・チャンネル数の16bit PCMのWAVにします。
        /// </summary>
        private static byte[] Convert(string path, int sampleRate, int channel)
        {
            // The reader is disposed only after the whole sound is written to memory, because the
            // sample chain pulls from it as it goes.
            using (var reader = Open(path))
            {
                // Every input is first read as float samples, so resampling and channel mixing
                // work the same way for WAV, MP3 and Vorbis.
                ISampleProvider source = reader.ToSampleProvider();
                // Only the rate is compared, so a source already at the requested rate passes
                // through unresampled.
                if (source.WaveFormat.SampleRate != sampleRate)
                {
                    source = new WdlResamplingSampleProvider(source, sampleRate);
                }
                // Only 1-to-2 and 2-to-1 channel changes are made. Any other pair keeps the source
                // channel count, and the output format below uses that count rather than the
                // requested one.
                if (source.WaveFormat.Channels == 1 && channel == 2)
                {
                    source = new MonoToStereoSampleProvider(source);
                }
                else if (source.WaveFormat.Channels == 2 && channel == 1)
                {
                    source = new StereoToMonoSampleProvider(source);
                }
                using (var ms = new MemoryStream())
                {
                    // IgnoreDisposeStream keeps the MemoryStream open when the writer is disposed.
                    // Disposing the writer finishes the WAV header before ToArray copies the
                    // bytes.
                    using (var writer = new WaveFileWriter(new IgnoreDisposeStream(ms), new WaveFormat(sampleRate, 16, source.WaveFormat.Channels)))
                    {
                        var pcm = new SampleToWaveProvider16(source);
                        // Each read covers one second of 16-bit output, for example 32000 bytes at
                        // 16000 Hz mono.
                        var buffer = new byte[pcm.WaveFormat.AverageBytesPerSecond];
                        int read;
                        while ((read = pcm.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writer.Write(buffer, 0, read);
                        }
                    }
                    return ms.ToArray();
                }
            }
        }

        private static WaveStream Open(string path)
        {
            // Extensions are matched in lowercase. Any other extension throws
            // NotSupportedException, which GetSound turns into a logged null.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".wav":
                    return new WaveFileReader(path);
                case ".mp3":
                    return new Mp3FileReader(path);
                case ".ogg":
                case ".oga":
                    return new VorbisStream(path);
                default:
                    throw new NotSupportedException(Path.GetExtension(path));
            }
        }

        /// <summary>
        /// Ogg Vorbis を NVorbis で読む WaveStream（32bit float）
        /// </summary>
        private class VorbisStream : WaveStream
        {
            /// <summary>
            /// Adapts the NVorbis reader, which yields float samples, to NAudio's byte-based
            /// WaveStream. Length and Position turn the reader's sample counts into bytes by
            /// multiplying by BlockAlign.
            /// </summary>
            private readonly NVorbis.VorbisReader _reader;
            private readonly WaveFormat _format;
            /// <summary>
            /// A reused float buffer that grows only when a larger read is asked for.
            /// </summary>
            private float[] _buffer = new float[0];

            public VorbisStream(string path)
            {
                _reader = new NVorbis.VorbisReader(path);
                _format = WaveFormat.CreateIeeeFloatWaveFormat(_reader.SampleRate, _reader.Channels);
            }

            public override WaveFormat WaveFormat
            {
                get { return _format; }
            }

            public override long Length
            {
                get { return _reader.TotalSamples * _format.BlockAlign; }
            }

            public override long Position
            {
                get { return _reader.SamplePosition * _format.BlockAlign; }
                set { _reader.SamplePosition = value / _format.BlockAlign; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Each IEEE float sample takes 4 bytes, and the request is trimmed to whole frames
                // so channels stay aligned. For stereo and count 4100, floats is 1025, trimmed to
                // 1024, so at most 4096 bytes are returned.
                int floats = count / 4;
                if (_buffer.Length < floats) _buffer = new float[floats];
                int read = _reader.ReadSamples(_buffer, 0, floats - floats % _format.Channels);
                // Copies the raw float bytes into the caller's buffer. A return of 0 ends the read
                // loop in Convert.
                Buffer.BlockCopy(_buffer, 0, buffer, offset, read * 4);
                return read * 4;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) _reader.Dispose();
                base.Dispose(disposing);
            }
        }

        public void ClockTick(object sender, TickEventArgs e)
        {
            // The rescan runs outside the lock, while the map swap and the cache clear happen
            // together inside it. Lookups therefore see either the old map with its cache or the
            // new map with an empty cache.
            if (e.IsMinuteChnaged)
            {
                var files = Scan();
                lock (_lock)
                {
                    _files = files;
                    _sounds.Clear();
                }
            }
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            _host = remotingHost;
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            if ((MessageCode)e.Message == MessageCode.DataRequest)
            {
                // Answers only data requests, sending the relative paths from GetFiles as text
                // under id 15.
                e.Client.SendText(Id, (int)MessageCode.Data, GetFiles());
            }
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }

        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
        }

        public void OnReceivedFile(ReceivedFileEventArgs e)
        {
        }

        public void OnReceivedZip(ReceivedZipEventArgs e)
        {
        }

        public void OnReceivedError(ReceivedErrorEventArgs e)
        {
        }

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
        {
        }
    }
}
