/*
 * Static front to a single Base.XamlParts instance, so every caller in the program shares the same
 * loaded parts. Each method forwards unchanged to that instance, and loading, lookup and element
 * creation behave as Base.XamlParts defines. Instance exposes the shared object directly.
 */
using System.Windows;

namespace IXTERIX.Broadcasting.Library
{
	public class XamlParts
	{
		/// <summary>
		/// Created once by the static constructor, before first use of the class.
		/// </summary>
		private static readonly Base.XamlParts _instance;

		static XamlParts()
		{
			_instance = new Base.XamlParts();
		}

		public static Base.XamlParts Instance
		{
			get
			{
				return _instance;
			}
		}

		public static void Load(string file)
		{
			_instance.Load(file);
		}

		public static void LoadXml(string xml)
		{
			_instance.LoadXml(xml);
		}

		public static bool ContainsKey(string key)
		{
			return _instance.ContainsKey(key);
		}

		public static FrameworkElement CreateInstanceOrDefault(string key)
		{
			return _instance.CreateInstanceOrDefault(key);
		}

		public static FrameworkElement CreateInstance(string primaryKey, string secondaryKey)
		{
			return _instance.CreateInstance(primaryKey, secondaryKey);
		}

		public static FrameworkElement CreateInstance(string key)
		{
			return _instance.CreateInstance(key);
		}

		public static FrameworkElement CreateInstanceByXaml(string xaml)
		{
			return _instance.CreateInstanceByXaml(xaml);
		}

		public static void Add(string key, string xml, int nodeCount)
		{
			_instance.Add(key, xml, nodeCount);
		}
	}
}
