// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.SceneLayerViewModel: a named CAD layer
// that can be shown or hidden.
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class SceneLayerViewModel : ViewModelBase<SceneLayer>
	{
		public SceneLayerViewModel( string name, SceneLayer layer ) : base( layer )
		{
			Name = name;
		}

		public string Name { get; }

		public bool IsVisible
		{
			get => Model.IsVisible;
			set
			{
				if( Model.IsVisible == value )
					return;
				Model.IsVisible = value;
				RaisePropertyChanged();
			}
		}
	}
}
