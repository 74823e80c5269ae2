/*
 * Reports a sound file problem, storing the key, sample rate and channel count in Data.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class SoundFileException : BaseException {

        public SoundFileException(LogLevel level, int id, string message, string key, int sampleRate, int channel) : this(level, id, message, key, sampleRate, channel, null, null) {
        }

        public SoundFileException(LogLevel level, int id, string message, string key, int sampleRate, int channel, string filename, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("key",        key);
            this.Data.Add("sampleRate", sampleRate);
            this.Data.Add("channel",    channel);
            // The file name is recorded only when non-empty. The short constructor passes null, so
            // it never adds 'file'.
            if (!string.IsNullOrEmpty(filename)) {
                this.Data.Add("file",   filename);
            }
        }
    }
}
