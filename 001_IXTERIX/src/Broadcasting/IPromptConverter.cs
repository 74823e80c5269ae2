/*
 * Disposable converter with an initialization step and a language list. It fills a variable
 * prompt, or maps a parameter key to text given a default.
 */
using System;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPromptConverter : IDisposable
    {
		bool IsInitialized { get; }
		
		void Initialize();

		string[] Languages { get; }

		bool Convert(VariablePrompt varp, params object[] args);

		string Convert(string paramKey, string defaultText);
	}
}
