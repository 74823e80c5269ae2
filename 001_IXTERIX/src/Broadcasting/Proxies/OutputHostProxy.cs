/*
 * Implements IOutputHost by forwarding sound requests, raw sound retrieval and text-to-speech to
 * three delegates given at construction. When a delegate is missing, RequestSound returns false,
 * GetSound returns an empty byte array and SpeakText does nothing.
 */
using System;
using System.Collections.Generic;

namespace IXTERIX.Broadcasting.Proxies
{
    public class OutputHostProxy : IOutputHost
    {
        private Func<string, int, int, byte[]> _funcGetSound;
        private Func<string, int, int, bool> _funcRequestSound;
        private Action<string, string, string, Dictionary<string, string>, string, Action<string, string, string, bool>> _funcSpeakText;

        /// <summary>
        /// The parameters come in request, get, speak order, which differs from the field order;
        /// callers must follow the constructor, not the fields.
        /// </summary>
        public OutputHostProxy(
            Func<string, int, int, bool> funcRequestSound,
            Func<string, int, int, byte[]> funcGetSound,
            Action<string, string, string, Dictionary<string, string>, string, Action<string, string, string, bool>> funcSpeakText)
        {
            _funcGetSound = funcGetSound;
            _funcRequestSound = funcRequestSound;
            _funcSpeakText = funcSpeakText;
        }

        public bool RequestSound(string key, int sampleRate, int channel)
        {
            if (_funcRequestSound != null)
            {
                return _funcRequestSound(key, sampleRate, channel);
            }
            else
            {
                return false;
            }
        }

        public byte[] GetSound(string key, int sampleRate, int channel)
        {
            if (_funcGetSound != null)
            {
                return _funcGetSound(key, sampleRate, channel);
            }
            else
            {
                // An empty array rather than null, so callers can read Length or iterate without a
                // check.
                return Arrays<byte>.Empty;
            }
        }

        public void SpeakText(string language, string talker, string text, Dictionary<string, string> addparams, string folderkey, Action<string, string, string, bool> callback)
        {
            if (_funcSpeakText != null)
            {
                // Without a delegate the callback is never invoked, so a caller waiting on it gets
                // no completion signal.
                _funcSpeakText(language, talker, text, addparams, folderkey, callback);
            }
        }
    }
}
