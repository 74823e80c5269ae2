/*
 * Releaves a LanguageSet, or XML with a language. One overload reports through a callback taking
 * an integer and text, and Release supplies the host.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IScriptReleaver
	{
		void Release(IScriptReleaverHost scriptReleverHost);

		bool Relieve(LanguageSet langset);
		
		List<string> Relieve(string xml, string language);

		bool Relieve(LanguageSet langset, Action<int, string> callback);
	}
}
