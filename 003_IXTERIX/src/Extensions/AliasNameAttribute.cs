/*
 * Attaches an alias string to enum fields and reads it back by reflection. ToAliasName returns an
 * empty string when the field has no alias.
 */
using System;
using System.Linq;
using System.Reflection;

namespace IXTERIX.Extensions
{
	public sealed class AliasNameAttribute : Attribute
	{
		private string _aliasName;

		public AliasNameAttribute(string aliasName)
		{
			this._aliasName = aliasName;
		}

		public string AliasName { get { return _aliasName; } set { _aliasName = value; } }
	}

	public static class AliasNameExtension
	{
		public static string ToAliasName(Enum value)
		{
		  // The field is found by the value's name, and only the first AliasNameAttribute on it is
		  // used.
		  AliasNameAttribute attribute = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(AliasNameAttribute), false).Cast<AliasNameAttribute>().FirstOrDefault();
		  return attribute == null ? "" : attribute.AliasName;
		}
	}
}
