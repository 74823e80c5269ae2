namespace IXTERIX.Broadcasting
{
	public enum OutputCancelMode
	{
		LastStopBehavior = 0,
		Immediate = 1,
		WithRemote = 2
	}
}
