// Stand-in for the outside extension methods Zenlelio.WELVIREL.PiWeb.Meshmodels.ConfigurationExtensions that apply
// stored CAD view settings to a scene view model.
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public static class ConfigurationExtensions
	{
		/// <summary>
		/// The camera state of the home view when none is stored: looking from the front right top onto the model.
		/// </summary>
		public static CameraState DefaultHomeCameraState { get; } = CameraState.Create().SetPosition( new Position3( 1000, -1000, 1000 ) ).SetTarget( Position3.Zeros ).SetVerticalDirection( UnitDirection3.UnitDirectionZ ).ToCameraState();

		public static void SetConfiguration( this SceneViewModel sceneViewModel, SceneViewConfiguration configuration )
		{
			configuration = configuration ?? SceneViewConfiguration.Default;
			sceneViewModel.AntialiasingActivated = configuration.AntialiasingActivated;
			sceneViewModel.IsCoordinateSystemVisible = configuration.IsCoordinateSystemVisible;
			sceneViewModel.IsViewCoordinateSystemVisible = configuration.IsViewCoordinateSystemVisible;
			sceneViewModel.IsRotationCenterVisible = configuration.IsRotationCenterVisible;
		}

		public static SceneViewConfiguration GetConfiguration( this SceneViewModel sceneViewModel )
		{
			return new SceneViewConfiguration( sceneViewModel.AntialiasingActivated, sceneViewModel.IsCoordinateSystemVisible, sceneViewModel.IsViewCoordinateSystemVisible, sceneViewModel.IsRotationCenterVisible );
		}

		/// <summary>
		/// Applies a stored camera state and rotation centre; without a camera state, or with fitScene, the scene is fitted
		/// into the view (keeping the stored viewing direction). Returns the camera state the view has afterwards.
		/// </summary>
		public static CameraState ApplyViewConfiguration( this SceneViewModel sceneViewModel, CameraState cameraState, Position3? rotationCenter, bool fitScene, SceneViewConfiguration configuration = null, Color4? background = null )
		{
			if( configuration != null )
				sceneViewModel.SetConfiguration( configuration );
			if( background.HasValue )
				sceneViewModel.Background = background.Value;

			sceneViewModel.SetCameraState( cameraState ?? DefaultHomeCameraState );
			sceneViewModel.RotationCenter = rotationCenter;
			if( fitScene || cameraState == null )
				sceneViewModel.FitScene( false, cameraState != null, rotationCenter.HasValue );

			sceneViewModel.Invalidate();
			return sceneViewModel.CameraState;
		}
	}
}
