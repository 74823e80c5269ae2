using IXTERIX.Broadcasting.Base;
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

		Busy = 8
	}

	public delegate void ScriptPlayEventHandler(object sender, ScriptPlayEventArgs e);
}
