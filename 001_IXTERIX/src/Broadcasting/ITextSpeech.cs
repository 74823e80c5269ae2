/*
 * Disposable named speech engine. CanSpeak returns an integer for a language and talker, and Speak
 * takes text, a file path and extra parameters.
 */
using System;
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface ITextSpeech : IDisposable
	{
		string Name { get; }

		bool IsInitialized { get; }

		bool IsBusy { get; }

		void Initialize();

		int CanSpeak(string langage, string talker);

		bool Speak(string langage, string talker, string text, string filePath, Dictionary<string, string> addparams);
	}
}
