// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.IValueFilterViewModel: a filter over the
// values of a column, with the values that pass it.
using System;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public interface IValueFilterViewModel
	{
		/// <summary>Raised when the selection of the filter changes.</summary>
		event EventHandler Changed;

		/// <summary>True when the value passes the filter.</summary>
		bool Match(object value);
	}
}
