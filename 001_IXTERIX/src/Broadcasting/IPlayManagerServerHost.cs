/*
 * Host services for the server play manager: queue to and cancel outputs, with cancel defaulting
 * to Immediate, and output sound files. It also selects prompts, enumerates variable parameters,
 * runs script releaving for a LanguageSet or XML, and exposes the output play events.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerServerHost : IPlayManagerHost
	{
		bool OutputAddQueue(ScriptPlayInfo[] spi);
		bool OutputCancel(int lineIndex, OutputCancelMode mode = OutputCancelMode.Immediate);

		void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError);

		event ScriptPlayEventHandler ScriptPlayEnd;

		event ScriptPlayEventHandler ScriptPlayChange;

		event LanguageQueryEventHandler LanguageSetBeforePlay;

		string SelectPrompt(string key, string lang, string talker);

		bool ReleaveScript(LanguageSet langset);

		Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints);
		
		List<string> ReleaveScript(string xml, string language);
	}
}
