using System;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// An object whose change notification is raised on request, naming the object that caused
	/// the change.
	/// </summary>
	public interface IRaiseChangedExplicitly
	{
		event EventHandler<ChangeRaisedEventArgs> Changed;

		void RaiseChanged(object raisedBy);
	}
}
