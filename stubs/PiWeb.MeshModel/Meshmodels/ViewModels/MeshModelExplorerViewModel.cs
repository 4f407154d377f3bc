// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.MeshModelExplorerViewModel: the window
// model that lists the models of a CAD view and those a provider offers. Plain stand-in for its view.
using System;
using System.Windows.Media;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class MeshModelExplorerViewModel : ViewModelBase
	{
		private bool _IsActive;
		private bool _ModelStatusVisible = true;

		public MeshModelExplorerViewModel( MeshModelRepository repository, SceneViewModel sceneViewModel, RenderService renderService, IMessenger messenger ) : base( messenger )
		{
			Repository = repository ?? throw new ArgumentNullException( nameof( repository ) );
			SceneViewModel = sceneViewModel;
			RenderService = renderService;
		}

		public MeshModelRepository Repository { get; }

		public SceneViewModel SceneViewModel { get; }

		public RenderService RenderService { get; }

		public IMeshModelProvider MeshModelProvider { get; set; }

		/// <summary>
		/// The user's own colours offered by the colour pickers.
		/// </summary>
		public Color[] CustomColors { get; set; } = new Color[0];

		/// <summary>
		/// Whether the update state of the models (new version, missing) is shown.
		/// </summary>
		public bool ModelStatusVisible
		{
			get => _ModelStatusVisible;
			set => Set( ref _ModelStatusVisible, value );
		}

		public bool IsActive
		{
			get => _IsActive;
			set => Set( ref _IsActive, value );
		}
	}
}
