/*
 * Play state shared by client and server play managers. Lines are addressed by integer index, with
 * queries for playing and stopped lines, per-line play info, stop control and change events.
 */
using System;
using IXTERIX.Events;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerCore
	{
		int[] GetNowPlayingLineIndexes();

		bool IsNowPlaying(int lineIndex);

		int[] GetStopPlayingLineIndexes();

		void StopPlaying(int lineIndex, bool withRemote);

		ScriptPlayInfo[] GetCurrent(int lineIndex);

		ScriptPlayInfo[] GetNowPlaying(int lineIndex);

		event EventHandler<NowPlayingEventArgs> NowPlayingChanged;

		event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;

		event EventHandler<NowPlayingEventArgs> PlayStopped;

		bool FromPlayWithRemote();
	}
}
