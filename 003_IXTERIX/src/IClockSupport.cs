/*
 * Contract for receivers of clock ticks through ClockTick, with an Allways flag.
 */
using IXTERIX.Events;

namespace IXTERIX
{
	public interface IClockSupport
	{
		bool Allways { get; }
		void ClockTick(object sender, TickEventArgs e);
	}
}
