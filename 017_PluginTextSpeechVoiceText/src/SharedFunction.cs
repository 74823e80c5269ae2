/*
 * Makes the inherited shared helpers reachable in this namespace without adding members.
 */
namespace Plugin.TextSpeech.VoiceText {
    internal class SharedFunction : IXTERIX.Common.SharedFunction {
    }
}
