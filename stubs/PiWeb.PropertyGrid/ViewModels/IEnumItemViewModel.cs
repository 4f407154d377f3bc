// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IEnumItemViewModel: one choice of
// a choice editor.
using System.ComponentModel;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IEnumItemViewModel : INotifyPropertyChanged
	{
		/// <summary>The value that choosing the item writes.</summary>
		object Model { get; }

		string Name { get; }

		ImageSource Image { get; }

		string ToolTip { get; }

		/// <summary>The heading the item is listed under; null for none.</summary>
		string Group { get; }

		bool IsSelected { get; set; }
	}
}
