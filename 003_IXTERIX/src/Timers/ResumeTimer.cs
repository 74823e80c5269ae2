/*
 * Wraps a System.Timers.Timer, auto-resetting every 250 ms by default, so that its ticks can be
 * held back while paused. Ticks that arrive during a pause are stored instead of raised, and only
 * the latest is kept. On resume, that one tick is raised only if the underlying timer has since
 * stopped.
 */
namespace IXTERIX.Timers
{
	using System;
	using System.Timers;

	public class ResumeTimer : IDisposable
	{
		bool _paused;

		Timer _baseTimer;

		ElapsedEventArgs _e;

		public delegate void ElapsedEventHandler(object sender, ElapsedEventArgs e);

		public event ElapsedEventHandler Elapsed;

		public ResumeTimer()
		{
			_baseTimer = new Timer();
			_baseTimer.Interval = 250.0;
			_baseTimer.AutoReset = true;

			_baseTimer.Elapsed += BaseTimer_Elapsed;
		}

		public double Interval
		{
			get
			{
				return _baseTimer.Interval;
			}

			set
			{
				_baseTimer.Interval = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return _baseTimer.Enabled;
			}

			set
			{
				_baseTimer.Enabled = value;
			}
		}

		public void Start()
		{
			_baseTimer.Start();
		}

		public void Stop()
		{
			_baseTimer.Stop();
		}

		public bool Paused
		{
			get
			{
				return _paused;
			}

			set
			{
				if (value)
					Suspend();
				else
					Resume();
			}
		}

		public void Resume()
		{
			if (!_paused)
				return;

			_paused = false;
			if (_e != null)
			{
				// A stored tick is replayed only when the timer has stopped and the object is not
				// disposed. Otherwise it is discarded, since a running timer will deliver a fresh
				// tick.
				if (!_baseTimer.Enabled && !_disposed)
					Elapsed?.Invoke(this, _e);

				_e = null;
			}
		}

		public void Suspend()
		{
			_paused = true;
		}

		void BaseTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Overwrites any earlier held tick, so several ticks during one pause yield at most
			// one replay.
			if (_paused)
				_e = e;
			else
				Elapsed?.Invoke(this, e);
		}

		bool _disposed;

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					try
					{
						_baseTimer.Stop();
					}
					catch { }

					_baseTimer.Elapsed -= BaseTimer_Elapsed;
					_baseTimer.Dispose();
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
