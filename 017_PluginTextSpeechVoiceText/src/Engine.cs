/*
 * Wraps a 32-bit speech synthesis engine that turns text into 16-bit PCM WAVE files. The static
 * Create and GetVoiceTextEngineInfo methods read an installed speaker and sampling rate from the
 * registry into an EngineInfo. The private constructor then binds the engine, either through a
 * loader assembly found by reflection or, if that fails, through language-suffixed exports of the
 * native DLL, and queries the pitch, speed, volume and pause ranges. Callers must call Initialize
 * before TextToFile does anything, may load user dictionaries into numbered slots, and should
 * dispose the instance to unload the engine. Every engine call branches on whether the loader
 * object exists, so both paths share the same state and rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using IXTERIX.Logs;
using IXTERIX.Exceptions;
using IXTERIX.Util;

namespace Plugin.TextSpeech.VoiceText
{
	/// <summary>
	/// VoiceTextの音声合成エンジンを利用して、テキストを音声ファイルに変換します。
	/// </summary>
	public class Engine
		: IDisposable
	{

		#region Native Function

		/// <summary>
		/// Request codes passed to the engine's info query. GetTtsInfo reads every code except
		/// VT_BUILD_DATE, VT_DB_DIRECTORY and VT_DB_BUILD_DATE as a 4-byte integer; those three are
		/// text and go through GetTtsInfoString.
		/// </summary>
		private enum VT_INFO_REQUEST
		{
			/// <summary>
			/// GetTtsInfo refuses this code and returns -9 without calling the engine, because the
			/// answer is a string.
			/// </summary>
			VT_BUILD_DATE = 0,
			VT_VERIFY_CODE = 1,
			VT_MAX_CHANNEL = 2,
			/// <summary>
			/// Read once in the constructor through GetTtsInfoString into _dbDirectory.
			/// </summary>
			VT_DB_DIRECTORY = 3,
			VT_LOAD_SUCCESS_CODE = 4,
			VT_MAX_SPEAKER = 5,
			VT_DEF_SPEAKER = 6,

			/// ロードした音声合成エンジンがサポートしているPCのSTDコードページ番号を応答する。 
			VT_CODEPAGE = 7,

			/// 音声データベースを参照するときのデータベースのパスをデータベースが
			/// 格納されているフォルダを指定するのか、データベースのあるファイル
			/// パスそのものを使用するのかを指定する 
			/// 0:音声データベースを格納しているフォルダ 
			/// 1:音声データベースファイルのフルパス 
			VT_DB_ACCESS_MODE = 8,

			/// 音声合成エンジンが固定少数小数演算を使用して高速化されているか応答する 
			/// 0:浮動小数を使用している 
			/// 1:固定少数小数演算を使用している 
			VT_FIXED_POINT_SUPPORT = 9,

			/// 音声合成エンジンがサポートしているサンプリング周波数を応答する 
			VT_SAMPLING_FREQUENCY = 10,

			/// 音声合成での最大の音の高さの設定値を応答する 
			VT_MAX_PITCH_RATE = 11,

			/// 音声合成での標準の音の高さの設定値を応答する 
			VT_DEF_PITCH_RATE = 12,

			/// 音声合成での最小の音の高さの設定値を応答する 
			VT_MIN_PITCH_RATE = 13,

			/// 音声合成での最大のスピードの設定値を応答する 
			VT_MAX_SPEED_RATE = 14,

			/// 音声合成での標準のスピードの設定値を応答する 
			VT_DEF_SPEED_RATE = 15,

			/// 音声合成での最小のスピードの設定値を応答する 
			VT_MIN_SPEED_RATE = 16,

			/// 音声合成での最大のボリュームの設定値を応答する 
			VT_MAX_VOLUME = 17,

			/// 音声合成での標準のボリュームの設定値を応答する 
			VT_DEF_VOLUME = 18,

			/// 音声合成での最小のボリュームの設定値を応答する 
			VT_MIN_VOLUME = 19,

			/// 音声合成文末ポーズの最大値を得る 
			VT_MAX_SENT_PAUSE = 20,

			/// 音声合成文末ポーズの標準値を得る 
			VT_DEF_SENT_PAUSE = 21,

			/// 音声合成文末ポーズの最小値を得る 
			VT_MIN_SENT_PAUSE = 22,

			/// データベースのビルド日付を応答する
			VT_DB_BUILD_DATE = 23,

			/// 音声合成読点ポーズの最大値を得る 
			VT_MAX_COMMA_PAUSE = 24,

			/// 音声合成読点ポーズの標準値を得る 
			VT_DEF_COMMA_PAUSE = 25,

			/// 音声合成読点ポーズの最小値を得る 
			VT_MIN_COMMA_PAUSE = 26,

		}

		/// <summary>
		/// バッファレンダリングの出力音声形式
		/// </summary>
		private enum VT_BUFFER_API_FMT
		{
			VT_BUFFER_API_FMT_S16PCM = 0,			///< リニアPCM 16bit
			VT_BUFFER_API_FMT_ALAW = 1,				///< ALAW:未実装
			VT_BUFFER_API_FMT_MULAW = 2,			///< MULAW:未実装
			VT_BUFFER_API_FMT_DADPCM = 3			///< DADPCM:未実装
		}

		/// <summary>
		/// ファイルレンダリングの出力音声形式 
		/// </summary>
		private enum VT_FILE_API_FMT
		{
			VT_FILE_API_FMT_S16PCM = 0,				///< リニアPCM 16bit short
			VT_FILE_API_FMT_ALAW = 1,				///< ALAW:未実装
			VT_FILE_API_FMT_MULAW = 2,				///< MULAW:未実装
			VT_FILE_API_FMT_DADPCM = 3,				///< DADPCM:未実装
			/// <summary>
			/// The only format the class renders with, through the _outFileFormat constant; its
			/// numeric value 4 is passed as an int on the loader path.
			/// </summary>
			VT_FILE_API_FMT_S16PCM_WAVE = 4,		///< リニアPCM 16bit short WAVE
			VT_FILE_API_FMT_U08PCM_WAVE = 5,		///< リニアPCM 8bit unsigned WAVE
			VT_FILE_API_FMT_ALAW_WAVE = 7,			///< ALAW:未実装 WAVE
			VT_FILE_API_FMT_MULAW_WAVE = 8,			///< MULAW:未実装 WAVE
			VT_FILE_API_FMT_MULAW_AU = 9			///< MULAW:未実装 AU
		}

		/// <summary>
		/// These delegate types are bound to native exports by LateBinding when no loader object is
		/// available; they use cdecl to match the exported functions.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int VtGetTtsInfoDegate(
			VT_INFO_REQUEST request,
			[MarshalAs(UnmanagedType.LPStr)]string licensefile,
			[Out]byte[] value,
			[Out]int valuesize
		);

		/// <summary>
		/// Initialize treats a return of 0 as a successful load and any other value as a failure
		/// code.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short VtLoadTtsDelegate(
			IntPtr hWnd,
			int nSpeakerID,
			[MarshalAs(UnmanagedType.LPStr)]string dbPath,
			[MarshalAs(UnmanagedType.LPStr)]string licensefile
		);

		/// <summary>
		/// (VT_LOAD_UserDict_***)
		/// 指定したファイルを辞書インデックス
		/// 番号として音声合成エンジンに登録します。
		/// ロードされたファイルの情報は、
		/// 音声合成エンジン内部にテーブルが作っ
		/// て保持してアンロードするまで継続しま
		/// す。指定なしでも１度はロードする必要
		/// があります。
		/// インデックス番号には1から9までの番
		/// 号を使用してください。
		/// この関数で設定した辞書は音声合成エン
		/// ジン全体に影響を与えるため、あるアプ
		/// リケーション等が辞書をロードした場合、
		/// そのPCに登録されている全ての猫使い
		/// からも設定した辞書が見えてしまいます。
		/// 辞書がなくなった場合（file=NULL)は
		/// 標準の辞書が有効になります。
		/// 
		/// 辞書が標準のユーザ辞書（dictidx=0）に登録された場合、すべて
		/// の処理で適応され、テキスト指示に関係なく全ての処理で適応され
		/// ます。ユーザ辞書インデックスを０以外でロードし、テキスト指示で
		/// 適応させた場合は、テキスト指示のみで適応され標準のユーザ辞書
		/// への影響はありません。	
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short VtLoadUserDictDegate(
			//辞書のインデックス番号 
			int dictidx,
			//インデックス番号に登録するバイナリ辞書のフルパス
			[MarshalAs(UnmanagedType.LPStr)]string filename
		);

		/// <summary>
		/// (VT_SetCommaPause_***)
		/// 読点に於けるポーズ長を音声合成エンジンに設定します。
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void VtSetCommaPauseDegate(
			//ポーズ長
			int pause,
			//話者ＩＤ 
			int nSpeakerID
		);

		/// <summary>
		/// (VT_TextToFile_***)
		/// 指定した音声合成エンジンで音声合成を行い、WAV形式
		/// にて保存する。
		/// パラメータにより指定した内容は、「.ini」よりも優先さ
		/// れる。戻り値は成功失敗に係らず常に１です。
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short VtTextToFileDegate(
			//出力音声の形式 
			VT_FILE_API_FMT fmt,
			//テキスト
			byte[] text,
			//音声(WAV形式)を書き込むファイルのフルパス 
			[MarshalAs(UnmanagedType.LPStr)]string filename,
			//話者ＩＤ 
			int nSpeakerID,
			//音の高さ0～100
			int pitch,
			//スピード0～200
			int speed,
			//ボリューム0～200
			int volume,
			//ポーズ長0～9999
			int pause,
			//辞書のインデックス番号
			int dictidx,
			//0:ユーザ指示辞書を有効 1:ユーザ指示辞書は無効
			int texttype
		);

		/// <summary>
		/// (VT_UnLoadTts_***)
		/// 指定した音声合成エンジン (VT_LoadTts_***) を開放します。
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void VtUnLoadTtsDelegate(
			//話者ＩＤ 
			int nSpeakerID
		);

		/// <summary>
		/// (VT_UNLOAD_UserDict_***)
		/// ロードされたユーザー辞書を開放します。
		/// (VT_LOAD_UserDict_***)で削除することでも同じ結果
		/// が得られます。
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short VtUnLoadUserDictDegate(
			//辞書のインデックス番号
			int dictidx
		);

		#endregion





		#region Private Field

		// バッチ処理用属性
		private LateBinding _lib;
		/// <summary>
		/// Set only by Initialize after a successful load; TextToFile does nothing while it is
		/// false, and Dispose unloads the engine only when it is true.
		/// </summary>
		private bool _isInitialized;

		// 外部関数参照
		private Dictionary<string, UserDictInfo> _userDicts = new Dictionary<string, UserDictInfo>();
		/// <summary>
		/// Reset to 1 and recomputed on every dictionary load, so its value between loads has no
		/// effect on which slot is chosen next.
		/// </summary>
		private int _nextUserDicIndex = 1;
		/// <summary>
		/// These seven delegates stay null on the loader path and are bound only when _engine is
		/// null.
		/// </summary>
		private VtGetTtsInfoDegate VtGetTtsInfo;
		private VtLoadTtsDelegate VtLoadTts;
		private VtUnLoadTtsDelegate VtUnLoadTts;
		private VtLoadUserDictDegate VtLoadUserDict;
		private VtUnLoadUserDictDegate VtUnLoadUserDict;
		private VtTextToFileDegate VtTextToFile;
		private VtSetCommaPauseDegate VtSetCommaPause;

		// Mono対応
		private string _funcNameVtGetTtsInfo;
		/// <summary>
		/// Export names built in the constructor by appending the upper-cased language, so only the
		/// native path uses them.
		/// </summary>
		private string _funcNameVtLoadTts;
		private string _funcNameVtUnLoadTts;
		private string _funcNameVtLoadUserDict;
		private string _funcNameVtUnLoadUserDict;
		private string _funcNameVtTextToFile;
		private string _funcNameVtSetCommaPause;

		// 32bitエンジンのキャッシュ用ローダー
		private VoiceTextEngineDelgate _engine;

		// エンジン基本情報
		private IntPtr _hWnd;
		/// <summary>
		/// Upper-cased copy of EngineInfo.Lang, used as the export name suffix and in log messages.
		/// </summary>
		private string _lang;
		private EngineInfo _ei;
		private int _speakerID;
		private int _frequency;
		/// <summary>
		/// Zero means verified, as IsVerified reports; a negative value is a negated error code
		/// from GetTtsInfo.
		/// </summary>
		private int _verifyCode;
		/// <summary>
		/// Drives _enc, the encoding used to turn text into the bytes passed to TextToFile.
		/// </summary>
		private int _codePage;
		private string _dbDirectory;

		// TextToFile用モードリスト
		private RangeInteger _pitch;
		private RangeInteger _speed;
		private RangeInteger _volume;
		private RangeInteger _pauseSentence;

		/// <summary>
		/// Comma pauses are not a TextToFile argument; they are pushed to the engine with
		/// SetCommaPause only when this range's Value changes.
		/// </summary>
		private RangeInteger _pauseComma;
		/// <summary>
		/// Last comma pause sent to the engine. It starts at the engine default, so nothing is sent
		/// until a caller changes PauseComma.Value.
		/// </summary>
		private int _pauseCommaCurrent;

		// テキスト入出力フォーマット設定
		private Encoding _enc;

		/// <summary>
		/// Slot whose index TextToFile uses when no known dictionary key is given; it always refers
		/// to an entry of _userDicts or is null.
		/// </summary>
		private UserDictInfo _userDictDefault;

		/// <summary>
		/// ファイルレンダリングの出力音声形式
		/// </summary> 
		private const VT_FILE_API_FMT _outFileFormat = VT_FILE_API_FMT.VT_FILE_API_FMT_S16PCM_WAVE;

		/// <summary>
		/// Info-only instances never load the engine: Initialize returns at once. The shown Create
		/// overloads always pass false.
		/// </summary>
		private bool _isInfoOnly;
		/// <summary>
		/// Supplies per-method log tags prefixed with the full type name.
		/// </summary>
		private TagList _tags;

		/// <summary>
		/// The _lock.
		/// </summary>
		private Object _lock = new Object();
		#endregion



		#region Constructor

		/// <summary>
		/// 指定したエンジン情報でコンストラクタで初期化を行います。
		/// </summary>
		/// <param name="ei">エンジン情報</param>
		/// <param name="hWnd">ウィンドウハンドル</param>
		/// <param name="isInfoOnly">情報取得のみかどうか</param>
		private Engine(EngineInfo ei, IntPtr hWnd, bool isInfoOnly)
		{
			// The tag list is built before validation so that it is ready for the methods that use
			// it.
			_tags = new TagList(new string[] { GetType().FullName });


			// The engine and its delegates are 32-bit only, so a 64-bit process (pointer size 8)
			// is rejected before any DLL is touched.
			if (IntPtr.Size != 4)
			{
				throw new RuntimeException(LogLevel.Critical, 500320, "32bitモードではありません。");
			}

			// The native DLL must exist even when the loader path succeeds, because ProductVersion
			// reads its version.
			if (string.IsNullOrEmpty(ei.DllPath))
			{
				throw new FileException(LogLevel.Critical, 500321, "DLLが指定されていません。", ei.DllPath);
			}
			if (!File.Exists(ei.DllPath))
			{
				throw new FileException(LogLevel.Critical, 500322, "指定されたDLLが存在しません。", ei.DllPath);
			}


			_ei = ei;
			_hWnd = hWnd;
			_isInfoOnly = isInfoOnly;
			// For example, a Lang of "abc" gives the suffix "ABC" and the export name
			// "VT_LOADTTS_ABC".
			_lang = ei.Lang.ToUpper();

			// Any failure on the loader path, including an empty or missing LoaderPath, the type
			// or method not being found, or GetEngine returning null, is swallowed by the empty
			// catch, leaving _engine null so the native fallback below is used.
			try
			{
				if (!File.Exists(ei.LoaderPath)) { throw new FileException(LogLevel.Critical, 500322, "指定されたDLLが存在しません。", ei.DllPath); }
				System.Reflection.Assembly _loader = System.Reflection.Assembly.LoadFile(ei.LoaderPath);
				if (_loader == null) { throw new FileException(LogLevel.Critical, 500322, "指定されたDLLが存在しません。", ei.DllPath); }
				// The loader is expected to expose a public static parameterless GetEngine method
				// on this type, since Invoke is called with a null target and no arguments.
				Type _type = _loader.GetType("IXTERIX.VoiceTextEngine.Loader");
				if (_type == null) { throw new FileException(LogLevel.Critical, 500322, "指定されたクラスが存在しません。", "IXTERIX.VoiceTextEngine.Loader"); }
				System.Reflection.MethodInfo _method = _type.GetMethod("GetEngine");
				if (_method == null) { throw new FileException(LogLevel.Critical, 500322, "指定されたメソッドが存在しません。", "GetEngine"); }
				object _class = _method.Invoke(null, null);
				if (_class == null) { throw new FileException(LogLevel.Critical, 500322, "指定されたメソッドの実行に失敗しました。", "GetEngine"); }
				this._engine = new VoiceTextEngineDelgate(_class);
			}
			catch { }

			// Fallback path: the exports are looked up by name from the native DLL.
			if (this._engine == null)
			{
				_funcNameVtGetTtsInfo = string.Format("VT_GetTTSInfo_{0}", _lang);
				_funcNameVtLoadTts = string.Format("VT_LOADTTS_{0}", _lang);
				_funcNameVtUnLoadTts = string.Format("VT_UNLOADTTS_{0}", _lang);
				_funcNameVtLoadUserDict = string.Format("VT_LOAD_UserDict_{0}", _lang);
				_funcNameVtUnLoadUserDict = string.Format("VT_UNLOAD_UserDict_{0}", _lang);
				_funcNameVtTextToFile = string.Format("VT_TextToFile_{0}", _lang);
				_funcNameVtSetCommaPause = string.Format("VT_SetCommaPause_{0}", _lang);
				_lib = new LateBinding(ei.DllPath);
			}

			try
			{
				if (this._engine == null)
				{
					// The info query is bound first because every GetTtsInfo call below depends on
					// it.
					VtGetTtsInfo = (VtGetTtsInfoDegate)_lib.GetDelegate(_funcNameVtGetTtsInfo, typeof(VtGetTtsInfoDegate));
				}

				// エンジン基本情報の取得
				_speakerID = GetTtsInfo(VT_INFO_REQUEST.VT_DEF_SPEAKER);
				_frequency = GetTtsInfo(VT_INFO_REQUEST.VT_SAMPLING_FREQUENCY);
				_codePage = GetTtsInfo(VT_INFO_REQUEST.VT_CODEPAGE);
				_verifyCode = GetTtsInfo(VT_INFO_REQUEST.VT_VERIFY_CODE);
				// Each value below is either the engine's answer or, when the query fails, a
				// negated error code, for example -4 for a return code of 4.
				_dbDirectory = GetTtsInfoString(VT_INFO_REQUEST.VT_DB_DIRECTORY);

				// TextToFile用モードリスト
				_pitch = new RangeInteger(
					GetTtsInfo(VT_INFO_REQUEST.VT_MIN_PITCH_RATE),
					GetTtsInfo(VT_INFO_REQUEST.VT_MAX_PITCH_RATE),
					GetTtsInfo(VT_INFO_REQUEST.VT_DEF_PITCH_RATE)
				);
				_speed = new RangeInteger(
					GetTtsInfo(VT_INFO_REQUEST.VT_MIN_SPEED_RATE),
					GetTtsInfo(VT_INFO_REQUEST.VT_MAX_SPEED_RATE),
					GetTtsInfo(VT_INFO_REQUEST.VT_DEF_SPEED_RATE)
				);
				_volume = new RangeInteger(
					GetTtsInfo(VT_INFO_REQUEST.VT_MIN_VOLUME),
					GetTtsInfo(VT_INFO_REQUEST.VT_MAX_VOLUME),
					GetTtsInfo(VT_INFO_REQUEST.VT_DEF_VOLUME)
				);
				_pauseSentence = new RangeInteger(
					GetTtsInfo(VT_INFO_REQUEST.VT_MIN_SENT_PAUSE),
					GetTtsInfo(VT_INFO_REQUEST.VT_MAX_SENT_PAUSE),
					GetTtsInfo(VT_INFO_REQUEST.VT_DEF_SENT_PAUSE)
				);

				_pauseComma = new RangeInteger(
					GetTtsInfo(VT_INFO_REQUEST.VT_MIN_COMMA_PAUSE),
					GetTtsInfo(VT_INFO_REQUEST.VT_MAX_COMMA_PAUSE),
					GetTtsInfo(VT_INFO_REQUEST.VT_DEF_COMMA_PAUSE)
				);
				_pauseCommaCurrent = _pauseComma.Value;

				if (this._engine == null)
				{
					// The remaining exports are bound only after the info queries succeed, so a
					// DLL whose info export fails never reaches this point.
					VtLoadTts = (VtLoadTtsDelegate)_lib.GetDelegate(_funcNameVtLoadTts, typeof(VtLoadTtsDelegate));
					VtUnLoadTts = (VtUnLoadTtsDelegate)_lib.GetDelegate(_funcNameVtUnLoadTts, typeof(VtUnLoadTtsDelegate));
					VtLoadUserDict = (VtLoadUserDictDegate)_lib.GetDelegate(_funcNameVtLoadUserDict, typeof(VtLoadUserDictDegate));
					VtUnLoadUserDict = (VtUnLoadUserDictDegate)_lib.GetDelegate(_funcNameVtUnLoadUserDict, typeof(VtUnLoadUserDictDegate));
					VtTextToFile = (VtTextToFileDegate)_lib.GetDelegate(_funcNameVtTextToFile, typeof(VtTextToFileDegate));
					VtSetCommaPause = (VtSetCommaPauseDegate)_lib.GetDelegate(_funcNameVtSetCommaPause, typeof(VtSetCommaPauseDegate));
				}

				// テキスト入出力フォーマット設定
				_enc = Encoding.GetEncoding(_codePage);
			}
			catch
			{
				// Construction fails as a whole: the exception is rethrown, so the caller never
				// receives a partly built instance.
				this._engine = null;
				throw;
			}
		}

		#endregion






		#region Public Property

		/// <summary>
		/// エンジン情報（DLLパス、サンプリング情報、スピーカーID、)
		/// </summary>
		public EngineInfo Info { get { return _ei; } }

		/// <summary>
		/// ウィンドウハンドル
		/// </summary>
		public IntPtr hWnd { get { return _hWnd; } }

		/// <summary>
		/// 言語
		/// </summary>
		public string Lang { get { return _lang; } }

		/// <summary>
		/// 話者ＩＤ
		/// </summary> 
		public int SpeakerID { get { return _speakerID; } }

		/// <summary>
		/// サンプリング周波数
		/// </summary>
		public int Frequency { get { return _frequency; } }

		/// <summary>
		/// コードページ
		/// </summary>
		public int CodePage { get { return _codePage; } }

		/// <summary>
		/// DBディレクトリ
		/// </summary>
		public string DbDirectory { get { return _dbDirectory; } }

		/// <summary>
		/// 音の高さの設定値
		/// </summary>
		public RangeInteger Pitch { get { return _pitch; } }

		/// <summary>
		/// スピードの設定値
		/// </summary>
		public RangeInteger Speed { get { return _speed; } }

		/// <summary>
		/// ボリュームの設定値
		/// </summary>
		public RangeInteger Volume { get { return _volume; } }

		/// <summary>
		/// ポーズ長の設定値
		/// </summary>
		public RangeInteger PauseSentence { get { return _pauseSentence; } }

		/// <summary>
		/// 読点ポーズ長の設定値
		/// </summary>
		public RangeInteger PauseComma { get { return _pauseComma; } }

		/// <summary>
		/// デフォルトで使用するユーザー辞書
		/// </summary>
		public string DefaultUserDictionary
		{
			// Returns the key of the default slot, or null when no default is set.
			get
			{
				if (_userDictDefault == null)
				{
					return null;
				}
				return _userDictDefault.Key;
			}
			set
			{
				// An empty or unknown key clears the default instead of throwing, so later
				// TextToFile calls without a key fall back to index 0.
				if (!string.IsNullOrEmpty(value) && _userDicts.ContainsKey(value))
				{
					_userDictDefault = _userDicts[value];
				}
				else
				{
					_userDictDefault = null;
				}
			}
		}

		/// <summary>
		/// 検証コード
		/// </summary>
		public bool IsVerified { get { return _verifyCode == 0; } }

		/// <summary>
		/// 検証コード
		/// </summary>
		public int VerifyCode { get { return _verifyCode; } }

		/// <summary>
		/// TextToFileを利用可能かどうか
		/// </summary>
		public bool IsInitialized { get { return _isInitialized; } }

		/// <summary>
		/// 情報取得のみかどうか
		/// </summary>
		public bool IsInfoOnly { get { return _isInfoOnly; } }

		/// <summary>
		/// バージョン
		/// </summary>
		public string ProductVersion
		{
			// On the loader path _lib was never created, so a temporary LateBinding on the native
			// DLL is opened just to read its version and is disposed at once.
			get
			{
				if (_engine != null)
				{
					LateBinding li = new LateBinding(_ei.DllPath);
					string ret = li.Version.ProductVersion;
					li.Dispose();
					return ret;
				}
				return _lib.Version.ProductVersion;
			}
		}

		#endregion





		#region Public Method

		/// <summary>
		/// 初期化を行います。
		/// </summary>
		public void Initialize()
		{
			string tag = _tags["Initialize"];
			// Repeated calls are no-ops, and info-only instances never load the engine.
			if (_isInfoOnly || _isInitialized)
			{
				return;
			}

			int ret = 0;
			if (_engine != null)
			{
				// Null database path and license file are passed on both paths.
				ret = _engine.Load(_hWnd, _speakerID, null, null);
			}
			else
			{
				ret = VtLoadTts(_hWnd, _speakerID, null, null);
			}
			// Success here is 0, unlike the dictionary and synthesis calls below, which treat 1 as
			// success.
			if (ret == 0)
			{
				Log.WriteEntry(tag, string.Format("VoiceText({0}:{1}:{2})のエンジンのDBをLoadしました。", _lang, _ei.Speaker, ProductVersion));
			}
			else
			{
				throw new ModuleMothodFailureException(LogLevel.Critical, 500325, string.Format("VoiceText({0}:{1})のエンジンのDBのLoadに失敗しました。", _lang, _ei.Speaker), _ei.DllPath, "LoadTts", string.Format("hWnd:{0} nSpeakerID:{1}", _hWnd, _speakerID), ret.ToString());
			}
			// Reached only on success, since a failed load throws above and leaves the instance
			// uninitialized.
			_isInitialized = true;

		}

		/// <summary>
		/// ユーザー辞書をロードする
		/// </summary>
		public void LoadUserDictionary(string key, string filePath)
		{
			// Uses ThreeState.Any, so reloading the current default key keeps it as the default.
			LoadUserDictionaryInner(key, filePath, ThreeState.Any);
		}

		/// <summary>
		/// デフォルトのユーザー辞書をロードする
		/// </summary>
		public void LoadUserDictionary(string key, string filePath, bool isDefault)
		{
			// True makes the new slot the default; false leaves no default if this key held it
			// before.
			LoadUserDictionaryInner(key, filePath, isDefault ? ThreeState.True : ThreeState.False);
		}

		/// <summary>
		/// ユーザー辞書をロードする
		/// </summary>
		private void LoadUserDictionaryInner(string key, string filePath, ThreeState flgDefault)
		{
			// Reloading an existing key first unloads its old slot, so each key holds at most one
			// slot at a time.
			string tag = _tags["LoadUserDictionaryInner"];

			// 事前のアンロード
			bool isDefault = false;
			if (_userDicts.ContainsKey(key))
			{
				UserDictInfo udi = _userDicts[key];
				// The entry is removed and the default cleared before the unload call, so a failed
				// unload still leaves the key gone from the map.
				_userDicts.Remove(key);
				if (_userDictDefault != null && _userDictDefault.Equals(udi))
				{
					_userDictDefault = null;
					isDefault = true;
				}
				int ret2 = 0;
				if (_engine != null)
				{
					ret2 = _engine.UnloadUserDict(udi.Index);
				}
				else
				{
					ret2 = VtUnLoadUserDict(udi.Index);
				}
				// Dictionary calls report success as 1; any other value throws and the new file is
				// not loaded.
				if (ret2 == 1)
				{
					Log.WriteEntry(tag, string.Format("VoiceText({0}:{1})ユーザー辞書(キー:{2} インデックス:{3} ファイル:{4})をアンロードしました。", _lang, _ei.Speaker, udi.Key, udi.Index, udi.FilePath));
				}
				else
				{
					throw new ModuleMothodFailureException(LogLevel.Critical, 500326, string.Format("VoiceText({0}:{1})ユーザー辞書(キー:{2} インデックス:{3} ファイル:{4})のアンロードに失敗しました。", _lang, _ei.Speaker, udi.Key, udi.Index, udi.FilePath), _ei.DllPath, "UnLoadUserDict", string.Format("dictidx:{0}", udi.Index), ret2.ToString());
				}
			}

			// 登録
			_nextUserDicIndex = 1;
			while (_userDicts.Values.Any(u => u.Index == _nextUserDicIndex))
			{
				_nextUserDicIndex++;
			}
			int ret = 0;
			if (_engine != null)
			{
				// The lowest index not held by another key is used. If key "a" is loaded at index
				// 1 and then reloaded, index 1 is unloaded and "a" is loaded again at index 1.
				ret = _engine.LoadUserDict(_nextUserDicIndex, filePath);
			}
			else
			{
				ret = VtLoadUserDict(_nextUserDicIndex, filePath);
			}
			// The map is updated only after the engine accepts the file, so a failed load leaves
			// the key absent.
			if (ret == 1)
			{
				_userDicts[key] = new UserDictInfo(key, _nextUserDicIndex, filePath);
				Log.WriteEntry(tag, string.Format("VoiceText({0}:{1})ユーザー辞書(キー:{2} インデックス:{3} ファイル:{4})をロードしました。", _lang, _ei.Speaker, key, _nextUserDicIndex, filePath));
				// With False, nothing is done here, so a key that was the default loses that role.
				switch (flgDefault)
				{
					case ThreeState.True:
						_userDictDefault = _userDicts[key];
						break;
					case ThreeState.Any:
						if (isDefault)
						{
							_userDictDefault = _userDicts[key];
						}
						break;
				}
				// Has no effect on the next load, which starts the scan from 1 again.
				_nextUserDicIndex++;
			}
			else
			{
				throw new ModuleMothodFailureException(LogLevel.Critical, 500327, string.Format("VoiceText({0}:{1})ユーザー辞書(キー:{2} インデックス:{3} ファイル:{4})のロードに失敗しました。", _lang, _ei.Speaker, key, _nextUserDicIndex, filePath), _ei.DllPath, "LoadUserDict", string.Format("dictidx:{0} filePath:{1}", _nextUserDicIndex, filePath), ret.ToString());
			}

		}


		/// <summary>
		/// 指定したDLLを使用して音声合成して指定したファイルパスに再生変換して保存します。
		/// </summary>
		/// <param name="text">文字列</param>
		/// <param name="filePath">ファイルパス</param>
		public void TextToFile(string text, string filePath)
		{
			TextToFile(text, filePath, null);
		}

		/// <summary>
		/// 指定したDLLを使用して音声合成して指定したファイルパスに再生変換して保存します。
		/// </summary>
		/// <param name="text">文字列</param>
		/// <param name="filePath">ファイルパス</param>
		/// <param name="userDictKey">ユーザー辞書のキー</param>
		public void TextToFile(string text, string filePath, string userDictKey)
		{
			// Returns silently, writing no file, when Initialize has not succeeded.
			if (!IsInitialized) { return; }
			// The lock serializes calls, so the comma pause setting and the synthesis that follows
			// it cannot interleave between threads.
			lock (_lock)
			{
				// 読点ポーズ設定
				if (_pauseCommaCurrent != _pauseComma.Value)
				{
					if (_engine != null)
					{
						_engine.SetCommaPause(_pauseComma.Value, _speakerID);
					}
					else
					{
						VtSetCommaPause(_pauseComma.Value, _speakerID);
					}
					_pauseCommaCurrent = _pauseComma.Value;
				}

				// The text is encoded with the engine's code page, the ranges' current values are
				// passed as they stand, and the dictionary index comes from GetUserDictIndex.
				int ret = 0;
				if (_engine != null)
				{
					ret = _engine.TextToFile(Convert.ToInt32(_outFileFormat), _enc.GetBytes(text), filePath, _speakerID, _pitch.Value, _speed.Value, _volume.Value, _pauseSentence.Value, GetUserDictIndex(userDictKey), 0);
				}
				else
				{
					ret = VtTextToFile(_outFileFormat, _enc.GetBytes(text), filePath, _speakerID, _pitch.Value, _speed.Value, _volume.Value, _pauseSentence.Value, GetUserDictIndex(userDictKey), 0);
				}
				// Any return other than 1 throws with log level Error rather than Critical,
				// carrying the text, the file path and the return code.
				if (ret != 1)
				{
					throw new TextToSpeechFailureException(LogLevel.Error, 500328, string.Format("VoiceText({0}:{1})の音声合成に失敗しました。", _lang, _ei.Speaker), text, filePath, ret);
				}
			}
		}

		/// <summary>
		/// Resolution order: the slot of a known key, then the default slot, then 0, which the
		/// native call comment calls the standard user dictionary.
		/// </summary>
		private int GetUserDictIndex(string key)
		{
			if (!string.IsNullOrEmpty(key) && _userDicts.ContainsKey(key))
			{
				return _userDicts[key].Index;
			}
			else
			{
				if (_userDictDefault != null)
				{
					return _userDictDefault.Index;
				}
				return 0;
			}
		}
		#endregion





		#region Private Method


		/// <summary>
		/// TTSINFOの情報を整数値で取得
		/// </summary>
		private int GetTtsInfo(VT_INFO_REQUEST request)
		{
			// String-valued requests are refused with -9 so the 4-byte buffer is never used for
			// text.
			switch (request)
			{
				case VT_INFO_REQUEST.VT_BUILD_DATE:
				case VT_INFO_REQUEST.VT_DB_DIRECTORY:
				case VT_INFO_REQUEST.VT_DB_BUILD_DATE:
					return -9;
			}

			int size = 4;
			byte[] value = new byte[size];
			int ret = 0;
			if (_engine != null)
			{
				ret = _engine.GetTTSInfo(Convert.ToInt32(request), null, value);
			}
			else
			{
				ret = VtGetTtsInfo(
					request,
					null,
					value,
					size
				);
			}
			// A zero return yields the 4-byte value read with BitConverter in machine byte order;
			// any other return yields its negation, for example 4 becomes -4.
			return (ret == 0) ? BitConverter.ToInt32(value, 0) : -ret;
		}

		/// <summary>
		/// TTSINFOの情報を文字列で取得
		/// </summary>
		private string GetTtsInfoString(VT_INFO_REQUEST request)
		{
			// Integer requests fall through to "-9" without calling the engine.
			switch (request)
			{
				case VT_INFO_REQUEST.VT_BUILD_DATE:
				case VT_INFO_REQUEST.VT_DB_DIRECTORY:
				case VT_INFO_REQUEST.VT_DB_BUILD_DATE:
					int ret = 0;
					// Buffer sizes are tried in growing order; for example, a directory path of
					// 100 bytes fails with code 4 at 64 bytes and succeeds at 512.
					foreach (int size in new int[] { 64, 512, 2048 })
					{
						byte[] value = new byte[size];
						if (_engine != null)
						{
							ret = _engine.GetTTSInfo(Convert.ToInt32(request), null, value);
						}
						else
						{
							ret = VtGetTtsInfo(
								request,
								null,
								value,
								size
							);
						}
						switch (ret)
						{
							case 4: //割当域不足
								// Code 4 means the buffer was too small, so the next size is
								// tried.
								continue;
							case 0: //正常
								// The bytes before the first NUL are decoded with the system ANSI
								// code page, not with the engine code page held in _enc.
								int len = Array.IndexOf(value, (byte)0);
								// With no terminating NUL, the whole buffer is decoded.
								if (len < 0) { len = size; }
								return Encoding.Default.GetString(value, 0, len);
							default: //異常
								return (-ret).ToString();
						}
					}
					// Reached only when all three sizes return 4, giving "-4".
					return (-ret).ToString();
			}
			return "-9";
		}

		#endregion




		#region IDisposable メンバ

		#region IDisposable Members

		/// <summary>
		/// The disposed value.
		/// </summary>
		private bool disposedValue = false;

		/// <summary>
		/// This code added to correctly implement the disposable pattern.
		/// </summary>
		/// <param name="disposing">A value indicating whether this instance is disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup runs once; later calls only set the flag again.
			if (!disposedValue)
			{
				if (disposing)
				{
					if (_engine != null)
					{
						try
						{
							// Unload runs only after a successful Initialize, and any exception
							// from it is swallowed so disposal always completes.
							if (_isInitialized)
							{
								_engine.Unload(_speakerID);
							}
						}
						catch { }
					}
					else if (_lib != null)
					{
						try
						{
							if (_isInitialized)
							{
								VtUnLoadTts(_speakerID);
							}
						}
						catch { }
						// The native library handle is released after the unload call that depends
						// on it.
						_lib.Dispose();
					}
				}
			}
			this.disposedValue = true;
		}

		/// <summary>
		/// This code added to correctly implement the disposable pattern.
		/// </summary>
		public void Dispose()
		{
			// No finalizer is declared, so disposal happens only through this call.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#endregion

		#region Static Method


		/// <summary>
		/// 引数で指定した話者とサンプリング周波数のVoiceTextのTextToSpeechクラスを生成します。
		/// このクラスから生成したインスタンスのInitializeメソッドを呼ばないとTextToFileメソッドは動作しません。
		/// 32ビットのみ対応になります。64ビットの場合は生成時に例外発生します。
		/// </summary>
		/// <param name="speaker">話者</param>
		/// <param name="sampling">サンプリング周波数</param>
		public static Engine Create(string speaker, string sampling)
		{
			// Speaker and sampling are registry subkey names under the engine root key.
			return Create(speaker, sampling, IntPtr.Zero);
		}

		/// <summary>
		/// 引数で指定した話者とサンプリング周波数のVoiceTextのTextToSpeechクラスを生成します。
		/// このクラスから生成したインスタンスのInitializeメソッドを呼ばないとTextToFileメソッドは動作しません。
		/// 32ビットのみ対応になります。64ビットの場合は生成時に例外発生します。
		/// </summary>
		/// <param name="speaker">話者</param>
		/// <param name="sampling">サンプリング周波数</param>
		/// <param name="hWnd">エンジンのハンドル</param>
		public static Engine Create(string speaker, string sampling, IntPtr hWnd)
		{
			// Registry lookup failures throw from GetVoiceTextEngineInfo before any engine is
			// created.
			return Create(GetVoiceTextEngineInfo(speaker, sampling), hWnd);
		}

		/// <summary>
		/// 引数で指定したエンジン情報のVoiceTextのTextToSpeechクラスを生成します。
		/// このクラスから生成したインスタンスのInitializeメソッドを呼ばないとTextToFileメソッドは動作しません。
		/// 32ビットのみ対応になります。64ビットの場合は生成時に例外発生します。
		/// </summary>
		/// <param name="ei">エンジン情報</param>
		public static Engine Create(EngineInfo ei)
		{
			return Create(ei, IntPtr.Zero);
		}

		/// <summary>
		/// 引数で指定したエンジン情報のVoiceTextのTextToSpeechクラスを生成します。
		/// このクラスから生成したインスタンスのInitializeメソッドを呼ばないとTextToFileメソッドは動作しません。
		/// 32ビットのみ対応になります。64ビットの場合は生成時に例外発生します。
		/// </summary>
		/// <param name="ei">エンジン情報</param>
		/// <param name="hWnd">エンジンのハンドル</param>
		public static Engine Create(EngineInfo ei, IntPtr hWnd)
		{
			// Returns null instead of throwing when the info is missing or not fully filled;
			// construction itself may still throw.
			if (ei == null || !ei.IsFilled) return null;
			return new Engine(ei, hWnd, false);
		}




		/// <summary>
		/// 引数で指定した話者とサンプリング周波数のVoiceTextのTextToSpeechクラスを生成するのに必要な情報を返します。
		/// </summary>
		/// <param name="speaker">話者</param>
		/// <param name="sampling">サンプリング周波数</param>
		public static EngineInfo GetVoiceTextEngineInfo(string speaker, string sampling)
		{

			RegistryKey regRoot32 = null;
			RegistryKey regSpeaker = null;
			RegistryKey regSampling = null;
			try
			{
				try
				{
					// Keys are looked up under HKLM, first at the plain path and then under
					// Wow6432Node, so the engine is found from either registry view.
					regRoot32 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VW\VT");
					if (regRoot32 == null)
					{
						// 32bit環境からも参照できるように措置
						regRoot32 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\VW\VT");
						if (regRoot32 == null)
						{
							throw new RegistoryException(LogLevel.Critical, 500301, "VoiceTextのレジストリキーが見つかりません。VoiceTextが正常にインストールされているか確認してください。", @"SOFTWARE\VW\VT");
						}
					}
				}
				catch (BaseException)
				{
					throw;
				}
				catch (System.Security.SecurityException exp)
				{
					throw new RegistoryException(LogLevel.Critical, 500302, "VoiceTextのレジストリキーを読み取る権限がありません。", @"SOFTWARE\VW\VT", exp);
				}
				regSpeaker = regRoot32.OpenSubKey(speaker);
				if (regSpeaker == null)
				{
					throw new RegistoryException(LogLevel.Critical, 500303, string.Format("{0}のレジストリキーが見つかりません。", speaker), @"SOFTWARE\VW\VT\" + speaker);
				}
				regSampling = regSpeaker.OpenSubKey(sampling);
				if (regSampling == null)
				{
					throw new RegistoryException(LogLevel.Critical, 500304, string.Format("{0}\\{1}のレジストリキーが見つかりません。", speaker, sampling), @"SOFTWARE\VW\VT\" + speaker + @"\" + sampling);
				}
				// Any other failure below is wrapped as UnknownException 500311, and the finally
				// block closes the three keys whatever the outcome.
				return GetVoiceTextEngineInfo(regSampling);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exp)
			{
				throw new UnknownException(LogLevel.Critical, 500311, "レジストリ参照中に未定義のエラーが発生しました。", exp);
			}
			finally
			{
				if (regSampling != null) { regSampling.Close(); }
				if (regSpeaker != null) { regSpeaker.Close(); }
				if (regRoot32 != null) { regRoot32.Close(); }
			}
		}


		/// <summary>
		/// 使用可能なVoiceTextのTextToSpeechクラスを生成するのに必要な情報を返します。
		/// </summary>
		public static EngineInfoCollection GetAllVoiceTextEngineInfos()
		{
			EngineInfoCollection ret = new EngineInfoCollection();

			RegistryKey regRoot32 = null;
			try
			{
				try
				{
					regRoot32 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VW\VT");
					if (regRoot32 == null)
					{
						// 32bit環境からも参照できるように措置
						regRoot32 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\VW\VT");
						if (regRoot32 == null)
						{
							throw new RegistoryException(LogLevel.Critical, 500301, "VoiceTextのレジストリキーが見つかりません。VoiceTextが正常にインストールされているか確認してください。", @"SOFTWARE\VW\VT");
						}
					}
				}
				catch (BaseException)
				{
					throw;
				}
				catch (System.Security.SecurityException exp)
				{
					throw new RegistoryException(LogLevel.Critical, 500302, "VoiceTextのレジストリキーを読み取る権限がありません。", @"SOFTWARE\VW\VT", exp);
				}
				// Each speaker and sampling subkey pair is tried; one that is broken is logged as
				// a warning and skipped, so a single bad install does not empty the list.
				foreach (string s in regRoot32.GetSubKeyNames())
				{
					RegistryKey regSpeaker = regRoot32.OpenSubKey(s);
					if (regSpeaker != null)
					{
						foreach (string s2 in regSpeaker.GetSubKeyNames())
						{
							RegistryKey regSampling = regSpeaker.OpenSubKey(s2);
							if (regSampling != null)
							{
								try
								{
									ret.Add(GetVoiceTextEngineInfo(regSampling));
								}
								catch (BaseException _exp)
								{
									_exp.Level = LogLevel.Warning;
									Log.WriteException(_exp);
								}
								// Each subkey is closed as soon as it has been read; only the root
								// key is left for the finally block.
								regSampling.Close();
							}
						}
						regSpeaker.Close();
					}
				}
				return ret;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exp)
			{
				throw new UnknownException(LogLevel.Critical, 500312, "レジストリ参照中に未定義のエラーが発生しました。", exp);
			}
			finally
			{
				if (regRoot32 != null) { regRoot32.Close(); }
			}
		}


		/// <summary>
		/// 引数で指定した話者とサンプリング周波数のVoiceTextのTextToSpeechクラスを生成するのに必要な情報を返します。
		/// </summary>
		/// <param name="regSampling">サンプリング周波数ごとのフォルダのキー</param>
		private static EngineInfo GetVoiceTextEngineInfo(RegistryKey regSampling)
		{

			// Returns null for a null key; the callers shown always pass an opened key.
			if (regSampling == null) { return null; }
			try
			{
				EngineInfo ei = new EngineInfo();

				// Speaker and sampling come from the last two segments of the key name; for a key
				// name ending in "SpeakerA\16", Speaker is "SpeakerA" and Sampling is "16".
				string[] key = regSampling.Name.Split('\\');
				ei.Speaker = key[key.Length - 2];
				ei.Sampling = key[key.Length - 1];

				ei.IsoCode = (string)regSampling.GetValue("ISOCode");
				ei.Lang = (string)regSampling.GetValue("Lang");

				// The values are read as strings; a value stored with another registry type fails
				// the cast and ends up as UnknownException 500351.
				string speakerid = (string)regSampling.GetValue("SpeakerID");
				if (speakerid == null) { throw new RegistoryException(LogLevel.Critical, 500313, string.Format("{0}\\{1}のレジストリ値「SpeakerID」が見つかりません。", ei.Speaker, ei.Sampling), regSampling.Name); }
				int _speakerid = -1;
				if (!int.TryParse(speakerid, out _speakerid)) { throw new RegistoryException(LogLevel.Critical, 500314, string.Format("{0}\\{1}のレジストリ値「SpeakerID」が数値ではありません。", ei.Speaker, ei.Sampling), regSampling.Name); }
				ei.SpeakerID = _speakerid;

				string sampling = (string)regSampling.GetValue("SamplingRate");
				if (sampling == null) { throw new RegistoryException(LogLevel.Critical, 500331, string.Format("{0}\\{1}のレジストリ値「SamplingRate」が見つかりません。", ei.Speaker, ei.Sampling), regSampling.Name); }
				int _sampling = -1;
				if (!int.TryParse(sampling, out _sampling)) { throw new RegistoryException(LogLevel.Critical, 500332, string.Format("{0}\\{1}のレジストリ値「SamplingRate」が数値ではありません。", ei.Speaker, ei.Sampling), regSampling.Name); }
				ei.SamplingRate = _sampling;

				string dir = (string)regSampling.GetValue("Path");
				if (dir == null) { throw new RegistoryException(LogLevel.Critical, 500341, string.Format("{0}\\{1}のレジストリ値「Path」が見つかりません。", ei.Speaker, ei.Sampling), regSampling.Name); }
				if (!Directory.Exists(dir)) { throw new FileException(LogLevel.Critical, 500342, string.Format("{0}\\{1}のレジストリ値「Path」に設定されているパス「{2}」が存在しません。", ei.Speaker, ei.Sampling, dir), dir); }
				// The engine DLL is expected in the bin folder under the registered Path.
				string dllFolder = Path.Combine(dir, "bin");
				if (!Directory.Exists(dllFolder)) { throw new FileException(LogLevel.Critical, 500343, "binフォルダが存在しません。", dllFolder); }
				if (ei.Lang != null)
				{
					string dllFileName = string.Format("vt_{0}.dll", ei.Lang);
					string dllPath = Path.Combine(dllFolder, dllFileName);
					if (!File.Exists(dllPath)) { throw new FileException(LogLevel.Critical, 500345, string.Format("binフォルダの中に{0}が存在しません。", dllFileName), dllPath); }
					ei.DllPath = dllPath;

					// The loader DLL is optional; when it is absent, LoaderPath becomes empty,
					// which sends the constructor to the native export path.
					string loaderFileName = string.Format("meldaria_vt_{0}.dll", ei.Lang);
					string loaderPath = Path.Combine(dllFolder, loaderFileName);
					if (File.Exists(loaderPath))
					{
						ei.LoaderPath = loaderPath;
					}
					else
					{
						ei.LoaderPath = "";
					}
				}
				else
				{
					// Without a Lang value, exactly one vt_*.dll must exist; its language is the
					// text after the last underscore, so "vt_abc.dll" gives "abc". LoaderPath is
					// not assigned in this branch.
					var targetDll = Directory.GetFiles(dllFolder, "vt_*.dll");
					switch (targetDll.Length)
					{
						case 0:
							throw new FileException(LogLevel.Critical, 500346, "binフォルダの中にvt_*.dllが存在しません。", dllFolder);
						case 1:
							ei.Lang = Path.GetFileNameWithoutExtension(targetDll[0]).Split('_').Last();
							ei.DllPath = targetDll[0];
							break;
						default:
							throw new FileException(LogLevel.Critical, 500347, "binフォルダの中に複数のvt_*.dllが存在します。", dllFolder);
					}
				}

				return ei;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exp)
			{
				throw new UnknownException(LogLevel.Critical, 500351, "レジストリ参照中に未定義のエラーが発生しました。", exp);
			}
		}
		#endregion


		#region ThreeState

		/// <summary>
		/// How a dictionary load treats the default slot: True sets it, False does not, and Any
		/// keeps it only if the reloaded key was already the default.
		/// </summary>
		private enum ThreeState : byte
		{
			Any = 0,
			False = 1,
			True = 2
		}

		#endregion

		#region UserDictInfo

		/// <summary>
		/// Immutable record of a loaded dictionary slot. It has no Equals override, so the
		/// default-slot check compares references.
		/// </summary>
		private class UserDictInfo

		{
			public readonly string Key;
			public readonly int Index;
			public readonly string FilePath;

			public UserDictInfo(string key, int index, string filePath)
			{
				Key = key;
				Index = index;
				FilePath = filePath;
			}
		}

		#endregion


	}
}
