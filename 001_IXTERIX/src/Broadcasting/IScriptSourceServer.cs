/*
 * Writable script source that loads scripts from a file or XML through a callback and registers
 * single scripts or lists.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IScriptSourceServer : IScriptSource
	{
		void Load(string file, Action<List<Script>> callback);

		void LoadXml(string xml, Action<List<Script>> callback);

		void Register(Script script);

		void Register(List<Script> scripts);
	}
}
