/*
 * Lets a user pick a standard and an alternate time of day with four hour/minute selectors and
 * stores them as "StartDate" and "StartDateAlt" in a Business object's data. Prepare must run
 * first: it keeps the business object and callback, takes the start date's day as base date and
 * fills the selectors with events suppressed. Each later selector change runs ProcChanged, which
 * rebuilds both times, writes any differences back and then invokes the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
	public partial class TimeResolverControl : UserControl
	{
		private DateTime _baseDate = DateTime.Today;
		private Business _business;
		private string _hint;
		private Action<object> _changedCallback;
		/// <summary>
		/// True while the code itself sets selector indexes, so the SelectionChanged handlers do
		/// nothing instead of re-entering ProcChanged.
		/// </summary>
		private bool _noEvents;

		public TimeResolverControl()
		{
			InitializeComponent();

			StdHour.SelectionChanged += StdHour_SelectionChanged;
			StdMinute.SelectionChanged += StdMinute_SelectionChanged;
			EtdHour.SelectionChanged += EtdHour_SelectionChanged;
			EtdMinute.SelectionChanged += EtdMinute_SelectionChanged;
		}

		void StdHour_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ProcChanged();
		}

		void StdMinute_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ProcChanged();
		}

		void EtdHour_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ProcChanged();
		}

		void EtdMinute_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ProcChanged();
		}

		void ProcChanged()
		{
			if ( _noEvents ) return;

			try
			{
				_noEvents = true;
				var changed = false;

				DateTime oldStdDate = _business.Data["StartDate"];
				DateTime? oldEtdDate = _business.Data["StartDateAlt"];
				// Selector indexes are the hour and minute values, so indexes 14 and 30 give 14:30
				// on the base date.
				var newStdDate = _baseDate.AddHours( StdHour.SelectedIndex ).AddMinutes( StdMinute.SelectedIndex );
				var newEtdDate = _baseDate.AddHours( EtdHour.SelectedIndex ).AddMinutes( EtdMinute.SelectedIndex );

				if ( newStdDate.CompareTo( _business.Data["StartDate"] ) != 0 )
				{
					changed = true;
					_business.Data["StartDate"] = newStdDate;

					// The alternate time follows the standard time when none is stored or it
					// matched the old standard time; for example, both at 10:00 and the standard
					// moved to 11:00 makes the alternate 11:00.
					if ( oldEtdDate == null || oldStdDate.CompareTo( newEtdDate ) == 0 )
					{
						EtdHour.SelectedIndex = newStdDate.Hour;
						EtdMinute.SelectedIndex = newStdDate.Minute;
						newEtdDate = newStdDate;
					}
				}

				// An alternate time equal to the standard time is stored as null.
				if ( newStdDate.CompareTo( newEtdDate ) == 0 )
				{
					if ( _business.Data["StartDateAlt"] != null )
					{
						changed = true;
						_business.Data["StartDateAlt"] = null;
					}
				}
				else
				{
					if ( _business.Data["StartDateAlt"] == null || newEtdDate.CompareTo( (DateTime) _business.Data["StartDateAlt"] ) != 0 )
					{
						changed = true;
						_business.Data["StartDateAlt"] = newEtdDate;
					}
				}

				if ( changed )
				{
					_changedCallback?.Invoke( _business );
				}
			}
			finally
			{
				_noEvents = false;
			}
		}

		public void Prepare( Business business, string hint, Action<object> changedCallback )
		{
			_business = business;
			_hint = hint;
			_changedCallback = changedCallback;

			try
			{
				_noEvents = true;

				DateTime stdDate = _business.Data["StartDate"];
				DateTime? etdDate = _business.Data["StartDateAlt"];

				_baseDate = stdDate.Date;

				StdHour.SelectedIndex = stdDate.Hour;
				StdMinute.SelectedIndex = stdDate.Minute;

				// With no alternate time stored, the alternate selectors show the standard time.
				EtdHour.SelectedIndex = ( etdDate ?? stdDate ).Hour;
				EtdMinute.SelectedIndex = ( etdDate ?? stdDate ).Minute;
			}
			finally
			{
				_noEvents = false;
			}
		}
	}
}
