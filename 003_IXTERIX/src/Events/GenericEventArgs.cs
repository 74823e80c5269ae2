/*
 * EventArgs carrying a single typed value, fixed once constructed.
 */
namespace IXTERIX.Events
{
	using System;

	public class GenericEventArgs<T> : EventArgs
	{
		public T Data
		{
			get;
			private set;
		}

		public GenericEventArgs(T data)
		{
			Data = data;
		}
	}
}
