/*
 * Adapts a single delegate to IScriptReleaverHost; CanSpeak forwards to it, and with no delegate
 * answers false and sets engineName to null.
 */
namespace IXTERIX.Broadcasting.Proxies {
	public class ScriptReleaverHostProxy : IScriptReleaverHost {
		private CanSpeakDelegate _funcCanSpeak;
		/// <summary>
		/// Needed because Func cannot carry the out engineName parameter.
		/// </summary>
		public delegate bool CanSpeakDelegate(string language, string talker, out string engineName);
		public ScriptReleaverHostProxy(CanSpeakDelegate funcCanSpeak) {
			_funcCanSpeak = funcCanSpeak;
		}
		#region IScriptReleaverHost メンバ

		public bool CanSpeak(string language, string talker, out string engineName) {
			if (_funcCanSpeak != null)
				return _funcCanSpeak(language, talker, out engineName);
			engineName = null;
			return false;
		}

		#endregion
	}
}
