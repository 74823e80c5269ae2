/*
 * Disposable selector, initialized with folders, picking a prompt by key, language and talker.
 */
using System;

namespace IXTERIX.Broadcasting
{
	public interface IPromptSelector : IDisposable
	{
		bool IsInitialized { get; }

		void Initialize(string[] folders);

		string Select(string key, string language, string talker);
	}
}
