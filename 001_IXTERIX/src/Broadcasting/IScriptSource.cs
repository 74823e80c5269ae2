/*
 * Keyed script store with lookup and listing, raising ScriptChanged on change.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IScriptSource
	{
		bool ContainsKey(string key);

		Script Get(string key);

		List<Script> GetList();

		event EventHandler ScriptChanged;
	}
}
