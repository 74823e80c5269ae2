namespace IXTERIX.Broadcasting
{
	/// <summary>
	/// A lower value means more urgent, from Emergency at 0 to Lesser at 3.
	/// </summary>
	public enum PlayPriority : byte
	{
		/// <summary>
		/// 緊急
		/// </summary>
		Emergency = 0,

		/// <summary>
		/// 重要
		/// </summary>
		High = 1,

		/// <summary>
		/// 通常
		/// </summary>
		Normal = 2,

		/// <summary>
		/// 重要でない
		/// </summary>
		Lesser = 3
	}
}
