// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.PreviewModel: a preview made of a
// text and an image; it matches a search text that its text contains.
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class PreviewModel : ViewModelBase, IPreviewModel, IFilterable
	{
		private string _Filter;

		public PreviewModel(string text, ImageSource image = null)
		{
			Text = text;
			Image = image;
		}

		public string Text { get; }

		public ImageSource Image { get; }

		public string Filter
		{
			get => _Filter;
			set
			{
				if (Set(ref _Filter, value))
					RaisePropertyChanged(nameof(IsFilterMatching));
			}
		}

		public bool IsFilterMatching => !string.IsNullOrEmpty(_Filter) && Text != null && Text.IndexOf(_Filter, StringComparison.CurrentCultureIgnoreCase) >= 0;

		public override string ToString()
		{
			return Text;
		}
	}
}
