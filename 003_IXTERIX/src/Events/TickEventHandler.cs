/*
 * Delegate signature for tick events carrying TickEventArgs, matching IClockSupport.ClockTick.
 */
namespace IXTERIX.Events
{
	public delegate void TickEventHandler(object sender, TickEventArgs e);
}
