/*
 * Holds a read-only selected page and a settable selected layer, and raises property change
 * notifications for both.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Controls.PageSelection {
	public interface IPageSelectionService : INotifyPropertyChanged {
		Page SelectedPage { get; }

		AmsLayer SelectedLayer { get; set; }
	}
}
