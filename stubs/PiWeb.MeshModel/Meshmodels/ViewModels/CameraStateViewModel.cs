// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.CameraStateViewModel and
// CameraStateViewModelBuilder: the standard views (top, front, iso, ...) offered by a CAD view.
using System;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class CameraStateViewModel : ViewModelBase
	{
		public CameraStateViewModel( string name, CameraState cameraState )
		{
			Name = name;
			CameraState = cameraState ?? throw new ArgumentNullException( nameof( cameraState ) );
		}

		public string Name { get; }

		public CameraState CameraState { get; }
	}

	public static class CameraStateViewModelBuilder
	{
		public static CameraStateViewModel CreateTopView( CameraState template ) => Create( "Top", template, new Direction3( 0, 0, -1 ), new Direction3( 0, 1, 0 ) );

		public static CameraStateViewModel CreateBottomView( CameraState template ) => Create( "Bottom", template, new Direction3( 0, 0, 1 ), new Direction3( 0, -1, 0 ) );

		public static CameraStateViewModel CreateLeftView( CameraState template ) => Create( "Left", template, new Direction3( 1, 0, 0 ), new Direction3( 0, 0, 1 ) );

		public static CameraStateViewModel CreateRightView( CameraState template ) => Create( "Right", template, new Direction3( -1, 0, 0 ), new Direction3( 0, 0, 1 ) );

		public static CameraStateViewModel CreateFrontView( CameraState template ) => Create( "Front", template, new Direction3( 0, 1, 0 ), new Direction3( 0, 0, 1 ) );

		public static CameraStateViewModel CreateBackView( CameraState template ) => Create( "Back", template, new Direction3( 0, -1, 0 ), new Direction3( 0, 0, 1 ) );

		public static CameraStateViewModel CreateIsoView( CameraState template ) => Create( "Iso", template, new Direction3( -1, 1, -1 ), new Direction3( 0, 0, 1 ) );

		/// <summary>
		/// An iso view looking down at 70 degrees.
		/// </summary>
		public static CameraStateViewModel CreateIso70View( CameraState template )
		{
			var angle = 70 * System.Math.PI / 180;
			var horizontal = (float)( System.Math.Cos( angle ) / System.Math.Sqrt( 2 ) );
			return Create( "Iso70", template, new Direction3( -horizontal, horizontal, -(float)System.Math.Sin( angle ) ), new Direction3( 0, 0, 1 ) );
		}

		private static CameraStateViewModel Create( string name, CameraState template, Direction3 viewDirection, Direction3 up )
		{
			template = template ?? CameraStateBuilder.DefaultCameraState;
			var distance = System.Math.Max( ( template.Position - template.Target ).Length, 1f );
			var direction = Zenlelio.DortaRa.SimpleX.Math.Normalize( viewDirection );
			var position = template.Target - direction * distance;
			var camera = CameraState.Create( template ).SetPosition( position ).SetVerticalDirection( Zenlelio.DortaRa.SimpleX.Math.Normalize( up ) ).ToCameraState();
			return new CameraStateViewModel( name, camera );
		}
	}
}
