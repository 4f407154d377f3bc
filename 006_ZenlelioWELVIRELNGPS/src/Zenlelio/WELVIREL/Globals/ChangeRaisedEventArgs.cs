using System;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Carries the object that caused a change, so a listener can ignore changes it made itself.
	/// </summary>
	public class ChangeRaisedEventArgs : EventArgs
	{
		public ChangeRaisedEventArgs(object raisedBy)
		{
			RaisedBy = raisedBy;
		}

		public object RaisedBy { get; }
	}
}
