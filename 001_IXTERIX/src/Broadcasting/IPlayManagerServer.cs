/*
 * Server-side play manager that takes its host through Release and reports when a script play
 * session ends.
 */
using System;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerServer : IPlayManagerCore
	{
		void Release(IPlayManagerServerHost playManagerServerHostProxy);

		event EventHandler<ScriptPlayEventArgs> ScriptPlaySessionEnd;
	}
}
