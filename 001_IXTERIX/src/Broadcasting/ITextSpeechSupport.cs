/*
 * Lets a plugin add speech engines to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface ITextSpeechSupport
	{
		void RegisterRequest(List<ITextSpeech> registry);
	}
}
