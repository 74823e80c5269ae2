using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using IXTERIX.Common;
using IXTERIX.Extensions;
using IXTERIX.Wpf;
using IXTERIX.Xml;


namespace IXTERIX.Settings.Base
{
	/// <summary>
	/// 設定の基本クラス
	/// </summary>
	public abstract class SettingsBase
	{
		/// <summary>
		/// Round-trip format for DateTime values: six fractional digits and the UTC offset, so a
		/// stored local time keeps its offset and sub-second part.
		/// </summary>
		private const string XmlFormatDateTime = "yyyy-MM-dd\\THH:mm:ss.ffffffzzz";

		private string _filePath;
		private XElement _dataRoot;
		private XDocument _doc = new XDocument();
		private bool _isModified;

		protected abstract void OnCreate(out XDocument doc);
		protected abstract void OnPrepareRootNode(XDocument doc, out XElement dataRoot, out bool isModified);
		protected abstract void OnValueChanged(XElement elem);
		protected abstract void OnSave(XDocument doc);

		// --------
		public static string GetConfigPath(Assembly executingAssembly)
		{
			var filePath = executingAssembly.Location;
			return Path.ChangeExtension(executingAssembly.Location, ".setting");
		}
		// --------
		public static bool ExistsSetting(Assembly executingAssembly)
		{
			return File.Exists(GetConfigPath(executingAssembly));
		}
		/// <summary>
		/// Existss the setting.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public static bool ExistsSetting(string path)
		{
			return File.Exists(path);
		}


		/// <summary>
		/// When create is true, the file is ignored and a fresh document comes from OnCreate, even
		/// if a file exists.
		/// </summary>
		public SettingsBase(string configPath, bool create)
		{
			_filePath = configPath;
			Load(create);
		}

		/// <summary>
		/// Reads the file, or creates the document, and prepares the root node. A subclass whose
		/// root node depends on its own fields calls it again once they are set.
		/// </summary>
		protected void Load(bool create)
		{
			string configPath = _filePath;
			_doc = new XDocument();
			if (File.Exists(configPath) && !create)
			{
				try
				{
					// If loading fails, the error goes on to the caller, whose fallback creates
					// the document anew.
					this._doc = XDocument.Load(configPath);
				}
				catch (Exception ex)
				{
                    Console.WriteLine(ex.Message);
					throw;
				}
			}
			else
			{
				OnCreate(out _doc);
				// OnPrepareRootNode sets _isModified again through its out parameter, so whatever
				// the subclass returns replaces this value.
				this._isModified = true;
			}
			OnPrepareRootNode(_doc, out _dataRoot, out _isModified);
		}

		public bool IsModified
		{
			get { return _isModified; }
		}


		/// <summary>
		/// コンフィグの存在チェック
		/// </summary>
		/// <param name="configPath">コンフィグのパス</param>
		/// <returns>存在していたらtrue</returns>
		public static bool ExistsConfig(string configPath)
		{
			return File.Exists(configPath);
		}


		/// <summary>
		/// 文字列として設定を取得
		/// </summary>
		/// <param name="name">設定名</param>
		/// <returns>設定</returns>
		public string GetInnerXml(string name)
		{
			// A null name matches a setting whose name attribute is empty or absent. When no
			// setting matches, ReadInnerXml is called on null, and callers treat a null result as
			// "missing".
			return _dataRoot.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == (name ?? string.Empty)).ReadInnerXml();
		}
		/// <summary>
		/// 文字列として設定を保存
		/// </summary>
		/// <param name="name">設定名</param>
		/// <param name="xml">設定</param>
 		public void SetInnerXml(string name, string xml)
		{
			XElement elem = _dataRoot.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == (name ?? string.Empty));
			if (elem != null)
			{
				elem.WriteInnerXml(xml);
			}
			else
			{
				// A new element is built by parsing the text, so xml must be well-formed markup
				// content; plain text with '<' or '&' throws here.
				elem = XElement.Parse(string.Format("<setting>{0}</setting>", xml));
				elem.SetAttributeValue("name", name ?? string.Empty);
				_dataRoot.Add(elem);
			}
			// The subclass hook runs before the modified flag is set, for both updated and newly
			// added settings.
			OnValueChanged(elem);
			_isModified = true;
		}


		// --------
		private const string ColorTypeName = "System.Windows.Media.Color";

		/// <summary>
		/// Color settings are read here, apart from GetValue and GetValueOrDefault, so the WPF Color
		/// type is loaded only when a Color is read (a runtime without WPF can still read the others).
		/// A value that does not parse gives fallback, or Transparent when fallback is null.
		/// </summary>
		private static object ReadColor(string innerXml, object fallback)
		{
			try
			{
				return Wpf.ColorConverter.ConvertFromString(innerXml);
			}
			catch
			{
				return fallback ?? Colors.Transparent;
			}
		}

		/// <summary>
		/// valuesの値を設定として返す
		/// </summary>
		public T GetValue<T>(string name)
		{
			string innerXml = GetInnerXml(name);
			// A missing setting gives default(T); an empty setting is passed on to the type
			// branches.
			if (innerXml == null)
			{
				return default(T);
			}

			Type type = typeof(T);
			object ret;
			if (type == typeof(string))
			{
				return (T)(object)innerXml;
			}
			else if (type.FullName == ColorTypeName)
			{
				ret = ReadColor(innerXml, null);
			}
			else if (type.IsValueType)
			{
				//value type is not nullable
				T value;
				// A non-nullable value type that fails to parse also gives default(T), so 0 cannot
				// be told apart from bad text.
				if (StringGenericExtension.TryParse<T>(innerXml, out value)) return value;
				return default(T);
			}
			else if (Nullable.GetUnderlyingType(type) != null)
			{
				//nullable value type
				T value;
				// The result of TryParse is ignored, so an unparsable nullable value comes back as
				// whatever the parser left in value.
				StringGenericExtension.TryParse<T>(innerXml, out value);
				return value;
			}
			else
			{
				//not handle value
				return default(T);
			}

			return (T)ret;
		}
		public T GetValueOrDefault<T>(string name, T @default)
		{
			string innerXml = GetInnerXml(name);
			if (innerXml == null)
			{
				return @default;
			}

			Type type = typeof(T);
			object ret;
			if (type == typeof(string))
			{
				// For strings, an empty setting falls back to the default as well, unlike GetValue
				// which returns "".
				if (!string.IsNullOrEmpty(innerXml)) return (T)(object)innerXml;
				return @default;
			}
			else if (type.FullName == ColorTypeName)
			{
				ret = ReadColor(innerXml, @default);
			}
			else if (type.IsValueType)
			{
				//value type is not nullable
				T value;
				if (StringGenericExtension.TryParse<T>(innerXml, out value)) return value;
				return @default;
			}
			else
			{
				//not handle value
				return @default;
			}

			return (T)ret;
		}
		public List<T> GetList<T>(string name)
		{
			string innerXml = GetInnerXml(name);
			if (innerXml == null)
			{
				// Missing gives null, not an empty list, so callers can tell "never saved" from
				// "saved empty".
				return null;
			}
			return ListSerializer<T>.FromXml(innerXml);
		}
		public Dictionary<TKey, TValue> GetDictionary<TKey, TValue>(string name)
		{
			string innerXml = GetInnerXml(name);
			if (innerXml == null) return null;

			return DictionarySerializer<TKey, TValue>.FromXml(innerXml);
		}
		// --------
		// SetValue
		//-------
		public void SetValue<T>(string name, T value)
		{
			SetValue(name, value, typeof(T));
		}
		public void SetValue(string name, object value, Type type)
		{
			if (type == typeof(string))
			{
				SetInnerXml(name, (string)value);
				return;
			}
			else if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
			{
				if (type == typeof(DateTime))
				{
					// DateTime is written in XmlFormatDateTime so that GetDateTime without formats
					// can read it back; other value types use their ToString, which follows the
					// current culture.
					SetInnerXml(name, ((DateTime)value).ToString(XmlFormatDateTime));
				}
				else
				{
					SetInnerXml(name, value.ToString());
				}
				return;
			}
			else if (type.IsGenericType &&
					type.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				Type elementType = Nullable.GetUnderlyingType(type);
				if (value == null)
				{
					// A null value reaches SetInnerXml as null, so a new setting element is
					// created with empty content.
					SetInnerXml(name, null);
				}
				else if (elementType == typeof(DateTime))
				{
					SetInnerXml(name, ((DateTime)value).ToString(XmlFormatDateTime));
				}
				else
				{
					SetInnerXml(name, value.ToString());
				}
				return;
			}
			else if (type.IsGenericType &&
				type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = type.GetGenericArguments()[0];
				// ListSerializer<T> is built by reflection because the element type is known only
				// at run time; it is given the list as its constructor argument.
				var ser = Activator.CreateInstance(
					typeof(ListSerializer<>).MakeGenericType(new[] { elementType }), new object[] { value });
				SetInnerXml(name, Serializer.Serialize(ser));
				return;
			}
			else if (type.IsGenericType &&
				type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				Type keyType = type.GetGenericArguments()[0];
				Type valueType = type.GetGenericArguments()[1];
				var ser = Activator.CreateInstance(
					typeof(DictionarySerializer<,>).MakeGenericType(new[] { keyType, valueType }), new object[] { value });
				SetInnerXml(name, Serializer.Serialize(ser));
			}
		}

		// --------
		/// <summary>
		/// 文字列として設定を取得
		/// </summary>
		/// <param name="name">設定名</param>
		/// <returns>設定</returns>
		public string GetString(string name)
		{
			return this.GetValue<string>(name);
		}
		/// <summary>
		/// キーの時刻を取得
		/// </summary>
		public DateTime GetDateTime(string name, params string[] formats)
		{
			DateTime value;
			// With no formats, the lenient shared parser is used; otherwise only an exact match to
			// one of the formats, using current culture and no styles, is accepted.
			if (formats.Length == 0)
			{
				//DateTime.Parseと違ってハイフンISO 8601対応
				SharedFunction.TryParseToDateTime(GetInnerXml(name), out value);
			}
			else
			{
				DateTime.TryParseExact(GetInnerXml(name), formats, null, DateTimeStyles.None, out value);
			}
			// On parse failure this returns DateTime.MinValue, which TryParse methods leave in
			// value.
			return value;
		}

		/// <summary>
		/// キーの時刻を取得
		/// </summary>
		public DateTime GetDateTimeOrDefault(string name, DateTime @default, params string[] formats)
		{
			DateTime value;
			bool isParsed;
			if (formats.Length == 0)
			{
				//DateTime.Parseと違ってハイフンISO 8601対応
				isParsed = SharedFunction.TryParseToDateTime(GetInnerXml(name), out value);
			}
			else
			{
				isParsed = DateTime.TryParseExact(GetInnerXml(name), formats, null, DateTimeStyles.None, out value);
			}
			if (isParsed)
			{
				return value;
			}
			else
			{
				return @default;
			}
		}
		/// <summary>
		/// キーの時刻を設定
		/// </summary>
		public void SetDateTime(string name, DateTime value)
		{
			SetInnerXml(name, value.ToString(XmlFormatDateTime));
		}
		/// <summary>
		/// キーの時刻を設定
		/// </summary>
		public void SetDateTime(string name, DateTime value, string format)
		{
			SetInnerXml(name, value.ToString(format));
		}
		/// <summary>
		/// キーの時刻を取得
		/// </summary>
		public DateTime? GetNullableOfDateTime(string name, params string[] formats)
		{
			DateTime value;
			bool isParsed;
			if (formats.Length == 0)
			{
				//DateTime.Parseと違ってハイフンISO 8601対応
				isParsed = SharedFunction.TryParseToDateTime(GetInnerXml(name), out value);
			}
			else
			{
				isParsed = DateTime.TryParseExact(GetInnerXml(name), formats, null, DateTimeStyles.None, out value);
			}
			if (isParsed)
			{
				return value;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// キーの時刻を設定
		/// </summary>
		public void SetDateTime(string name, DateTime? value)
		{
			if (value.HasValue)
			{
				SetInnerXml(name, value.Value.ToString(XmlFormatDateTime));
			}
			else
			{
				SetInnerXml(name, null);
			}
		}
		/// <summary>
		/// キーの時刻を設定
		/// </summary>
		public void SetDateTime(string name, DateTime? value, string format)
		{
			if (value.HasValue)
			{
				SetInnerXml(name, value.Value.ToString(format));
			}
			else
			{
				SetInnerXml(name, null);
			}
		}

		// --------
		public void Save()
		{
			Save(false);
		}
		public void Save(bool force)
		{
			if (_doc == null || _filePath == null)
			{
				return;
			}
			try
			{
				// This load only checks that a file on disk is readable XML; it throws and skips
				// the save when the file is corrupt. An absent file is written anew.
				if (File.Exists(_filePath)) XDocument.Load(_filePath);
				if (force || _isModified)
				{
					// OnSave runs even if the file turns out to be locked, so the document may
					// change without being written.
					OnSave(_doc);
					if (!File.Exists(_filePath) || !IsFileLocked())
					{
						// The modified flag is never cleared after saving, so each later Save
						// writes again.
						_doc.Save(_filePath);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public bool IsFileLocked()
		{
			FileStream stream = null;
			try
			{
				// Opening with FileShare.None fails if any other handle is open, so any open
				// failure, a missing file included, counts as locked.
				using (stream = new FileStream(_filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
				}
			}
			catch
			{
				return true;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			return false;
		}
	}
}
