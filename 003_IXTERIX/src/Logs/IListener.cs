/*
 * Contract for log listeners that take log reports and flush requests.
 */
using IXTERIX.Events;

namespace IXTERIX.Logs
{
	public interface IListener
	{
		void Report(object sender, LogEventArgs e);
		void FlushRequest(object sender, System.EventArgs e);
	}
}
