/*
 * Outcome codes for a script play, stored in one byte. OK, Failure and PlayerNotFound are aliases
 * carrying the same values as Complete, PlayerError and LineNotExists.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public enum ScriptPlayResult : byte
	{
		None = 0,

		Enqueued = 1,

		Complete = 2,

		Canceled = 3,

		Interrupt = 4,

		PromptNotFound = 5,

		PlayerError = 6,

		LineNotExists = 7,

		Busy = 8,

		// Names used by other versions of the callers.
		OK = Complete,

		Failure = PlayerError,

		PlayerNotFound = LineNotExists
	}

	public delegate void ScriptPlayEventHandler(object sender, ScriptPlayEventArgs e);
}
