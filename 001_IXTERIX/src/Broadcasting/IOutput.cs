/*
 * Disposable output line that queues script play info and raises start, change, end and language
 * events. Release gives it its line index and host proxy, IsInitialized and IsBusy report its
 * state, and Cancel takes an OutputCancelMode.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IOutput : IDisposable
	{
		bool IsInitialized { get; }

		bool IsBusy { get; }

		void Release(int lineIndex, IOutputHost hostProxy);

		void Initialize();

		bool AddQueue(ScriptPlayInfo[] spi);

		void Cancel(OutputCancelMode mode);

		void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError);

		event ScriptPlayEventHandler ScriptPlayStart;

		event ScriptPlayEventHandler ScriptPlayEnd;

		event ScriptPlayEventHandler ScriptPlayChange;

		event LanguageQueryEventHandler LanguageSetBeforePlay;
	}
}
