// Stand-in for the outside configuration records of Zenlelio.WELVIREL.PiWeb.Meshmodels: how the 3D scene is shown
// (SceneViewConfiguration), how a CAD model is drawn (CadViewConfiguration), the camera settings
// (CameraConfiguration) and all three together (CadEditorConfiguration).
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public sealed class SceneViewConfiguration : IEquatable<SceneViewConfiguration>
	{
		public static readonly SceneViewConfiguration Default = new SceneViewConfiguration( true, false, true, false );

		public SceneViewConfiguration( bool antialiasingActivated, bool isCoordinateSystemVisible, bool isViewCoordinateSystemVisible, bool isRotationCenterVisible )
		{
			AntialiasingActivated = antialiasingActivated;
			IsCoordinateSystemVisible = isCoordinateSystemVisible;
			IsViewCoordinateSystemVisible = isViewCoordinateSystemVisible;
			IsRotationCenterVisible = isRotationCenterVisible;
		}

		public bool AntialiasingActivated { get; }
		public bool IsCoordinateSystemVisible { get; }
		public bool IsViewCoordinateSystemVisible { get; }
		public bool IsRotationCenterVisible { get; }

		public bool Equals( SceneViewConfiguration other ) => !( other is null ) && AntialiasingActivated == other.AntialiasingActivated && IsCoordinateSystemVisible == other.IsCoordinateSystemVisible && IsViewCoordinateSystemVisible == other.IsViewCoordinateSystemVisible && IsRotationCenterVisible == other.IsRotationCenterVisible;
		public override bool Equals( object obj ) => Equals( obj as SceneViewConfiguration );
		public override int GetHashCode() => ( AntialiasingActivated ? 1 : 0 ) | ( IsCoordinateSystemVisible ? 2 : 0 ) | ( IsViewCoordinateSystemVisible ? 4 : 0 ) | ( IsRotationCenterVisible ? 8 : 0 );
		public static bool operator ==( SceneViewConfiguration a, SceneViewConfiguration b ) => a is null ? b is null : a.Equals( b );
		public static bool operator !=( SceneViewConfiguration a, SceneViewConfiguration b ) => !( a == b );
	}

	public sealed class CadViewConfiguration
	{
		public static readonly CadViewConfiguration Default = new CadViewConfiguration();

		public CadViewConfiguration() : this( true, true, 1f, new string[0], false )
		{
		}

		public CadViewConfiguration( bool showMeshes, bool showEdges, float lineWidth, IEnumerable<string> hiddenLayers, bool userDefined )
		{
			ShowMeshes = showMeshes;
			ShowEdges = showEdges;
			LineWidth = lineWidth;
			HiddenLayers = ( hiddenLayers ?? Enumerable.Empty<string>() ).ToArray();
			UserDefined = userDefined;
		}

		public bool ShowMeshes { get; }
		public bool ShowEdges { get; }
		public float LineWidth { get; }
		public string[] HiddenLayers { get; }

		/// <summary>
		/// Whether the line width was entered by the user rather than picked from the standard widths.
		/// </summary>
		public bool UserDefined { get; set; }
	}

	public sealed class CameraConfiguration
	{
		public static readonly CameraConfiguration Default = new CameraConfiguration( null, null, null, null );

		private CameraConfiguration( CameraState cameraState, Position3? rotationCenter, CameraState homeCameraState, Position3? homeRotationCenter )
		{
			CameraState = cameraState;
			RotationCenter = rotationCenter;
			HomeCameraState = homeCameraState;
			HomeRotationCenter = homeRotationCenter;
		}

		public CameraState CameraState { get; }
		public Position3? RotationCenter { get; }
		public CameraState HomeCameraState { get; }
		public Position3? HomeRotationCenter { get; }

		public CameraConfiguration With( CameraState cameraState ) => new CameraConfiguration( cameraState, RotationCenter, HomeCameraState, HomeRotationCenter );

		public CameraConfiguration With( Position3? rotationCenter ) => new CameraConfiguration( CameraState, rotationCenter, HomeCameraState, HomeRotationCenter );

		public CameraConfiguration WithHomeSetting( CameraState homeCameraState ) => new CameraConfiguration( CameraState, RotationCenter, homeCameraState, HomeRotationCenter );

		public CameraConfiguration WithHomeSetting( Position3? homeRotationCenter ) => new CameraConfiguration( CameraState, RotationCenter, HomeCameraState, homeRotationCenter );
	}

	public sealed class CadEditorConfiguration
	{
		public static readonly CadEditorConfiguration Default = new CadEditorConfiguration( CameraConfiguration.Default, CadViewConfiguration.Default, SceneViewConfiguration.Default );

		private CadEditorConfiguration( CameraConfiguration cameraConfiguration, CadViewConfiguration cadViewConfiguration, SceneViewConfiguration sceneViewConfiguration )
		{
			CameraConfiguration = cameraConfiguration;
			CadViewConfiguration = cadViewConfiguration;
			SceneViewConfiguration = sceneViewConfiguration;
		}

		public CameraConfiguration CameraConfiguration { get; }
		public CadViewConfiguration CadViewConfiguration { get; }
		public SceneViewConfiguration SceneViewConfiguration { get; }

		public CadEditorConfiguration With( CameraConfiguration cameraConfiguration ) => new CadEditorConfiguration( cameraConfiguration, CadViewConfiguration, SceneViewConfiguration );

		public CadEditorConfiguration With( CadViewConfiguration cadViewConfiguration ) => new CadEditorConfiguration( CameraConfiguration, cadViewConfiguration, SceneViewConfiguration );

		public CadEditorConfiguration With( SceneViewConfiguration sceneViewConfiguration ) => new CadEditorConfiguration( CameraConfiguration, CadViewConfiguration, sceneViewConfiguration );
	}
}
