/*
 * Contract for a setting that offers Meomry and Restore, change flags, its Type and its current
 * value.
 */
using System;

namespace IXTERIX.Settings
{
	public interface IHistoryValue
	{
		void Meomry();
		void Restore();

		Type Type { get; }
		bool ChangedFromInitial { get; }
		bool Changed { get; }
		object GetValue();
	}
}
