/*
 * Reports a failed text-to-speech call, storing the input text, the wav string and the integer
 * return code rc in Data.
 */
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class TextToSpeechFailureException : BaseException {

        public TextToSpeechFailureException(LogLevel level, int id, string message, string text, string wav, int rc) : base(level, id, message, null) {
            this.Data.Add("text", text);
            this.Data.Add("wav",  wav);
            this.Data.Add("rc",   rc);
        }
    }
}
