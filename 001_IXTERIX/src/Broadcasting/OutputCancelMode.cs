namespace IXTERIX.Broadcasting
{
	/// <summary>
	/// Aliases share values with the first three names, so a switch cannot list an alias and its
	/// target together.
	/// </summary>
	public enum OutputCancelMode
	{
		LastStopBehavior = 0,
		Immediate = 1,
		WithRemote = 2,
		// Names used by other versions of the callers.
		CurrentQueue = LastStopBehavior,
		Activation = LastStopBehavior,
		AllQueue = Immediate,
		Partway = WithRemote
	}
}
