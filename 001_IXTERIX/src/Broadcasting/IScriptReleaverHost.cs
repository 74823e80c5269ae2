/*
 * Host check whether a language and talker can be spoken, naming the engine.
 */
namespace IXTERIX.Broadcasting
{
	public interface IScriptReleaverHost
	{
		bool CanSpeak(string langage, string talker, out string engineName);
	}
}
