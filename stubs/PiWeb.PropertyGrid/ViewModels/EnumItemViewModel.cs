// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EnumItemViewModel: one choice of a
// choice editor.
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class EnumItemViewModel : ViewModelBase, IEnumItemViewModel
	{
		private bool _IsSelected;

		public EnumItemViewModel(object model, string name)
			: this(model, name, null, null, null, false)
		{
		}

		public EnumItemViewModel(object model, string name, bool selected)
			: this(model, name, null, null, null, selected)
		{
		}

		public EnumItemViewModel(object model, ImageSource image, bool selected)
			: this(model, null, image, null, null, selected)
		{
		}

		public EnumItemViewModel(object model, string name, ImageSource image, bool selected)
			: this(model, name, image, null, null, selected)
		{
		}

		public EnumItemViewModel(object model, string name, ImageSource image, string toolTip, bool selected)
			: this(model, name, image, toolTip, null, selected)
		{
		}

		public EnumItemViewModel(object model, string name, ImageSource image, string toolTip, string group, bool selected)
		{
			Model = model;
			Name = name;
			Image = image;
			ToolTip = toolTip;
			Group = group;
			_IsSelected = selected;
		}

		public object Model { get; }

		public string Name { get; }

		public ImageSource Image { get; }

		public string ToolTip { get; }

		public string Group { get; }

		public bool IsSelected
		{
			get => _IsSelected;
			set => Set(ref _IsSelected, value);
		}

		public override string ToString()
		{
			return Name ?? Model?.ToString();
		}
	}
}
