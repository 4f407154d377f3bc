// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.TextWithCommandViewModelBase: a text
// editor with a button beside it that runs a command (e.g. opens a dialog).
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public abstract class TextWithCommandViewModelBase : PropertyViewModelBase<string>
	{
		private string _Text;

		protected TextWithCommandViewModelBase(IPropertyConnector<string> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		/// <summary>Setting the text writes it to all edited objects.</summary>
		public string Text
		{
			get => _Text;
			set
			{
				if (Update(ref _Text, value) && !IsRefreshing)
					Model.Value = value;
			}
		}

		/// <summary>The command of the button.</summary>
		public ICommand RunCommand { get; protected set; }

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value);
			Text = HasDifferentValues ? string.Empty : value;
		}
	}
}
