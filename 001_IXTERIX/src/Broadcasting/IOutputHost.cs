/*
 * Host services for an output: check for and fetch sound data by key, sample rate and channel
 * count, and speak text with a result callback.
 */
using System;
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IOutputHost
	{
		bool RequestSound(string key, int sampleRate, int channel);

		byte[] GetSound(string key, int sampleRate, int channel);

		void SpeakText(string language, string talker, string text, Dictionary<string, string> addparams, string folderkey, Action<string, string, string, bool> callback);
	}
}
