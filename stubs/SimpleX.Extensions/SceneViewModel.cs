// Stand-in for the outside class Zenlelio.DortaRa.SimpleX.Extensions.SceneViewModel: the state of a 3D view (scene
// branches, camera, rotation centre, display options, editors). Fitting and camera maths work; nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public class SceneViewModel : INotifyPropertyChanged, IDisposable
	{
		private readonly List<SceneBranch> _SceneBranches = new List<SceneBranch>();
		private CameraState _CameraState = CameraStateBuilder.DefaultCameraState;
		private Position3? _RotationCenter;
		private bool _AntialiasingActivated;
		private bool _IsCoordinateSystemVisible;
		private bool _IsViewCoordinateSystemVisible;
		private bool _IsRotationCenterVisible;
		private Color4 _Background = Color4.Transparent;
		private ViewPort _ViewPort = new ViewPort( 640, 480 );

		public SceneViewModel( RenderService renderService )
		{
			RenderService = renderService ?? throw new ArgumentNullException( nameof( renderService ) );
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when the scene needs to be drawn again.
		/// </summary>
		public event EventHandler Invalidated;

		public RenderService RenderService { get; }

		/// <summary>
		/// The editors that handle mouse input, the top one first.
		/// </summary>
		public Stack<SceneEditor> Editors { get; } = new Stack<SceneEditor>();

		public IReadOnlyList<SceneBranch> SceneBranches => _SceneBranches;

		public CameraState CameraState
		{
			get => _CameraState;
			set => Set( ref _CameraState, value ?? CameraStateBuilder.DefaultCameraState );
		}

		public Position3? RotationCenter
		{
			get => _RotationCenter;
			set => Set( ref _RotationCenter, value );
		}

		public bool AntialiasingActivated
		{
			get => _AntialiasingActivated;
			set => Set( ref _AntialiasingActivated, value );
		}

		public bool IsCoordinateSystemVisible
		{
			get => _IsCoordinateSystemVisible;
			set => Set( ref _IsCoordinateSystemVisible, value );
		}

		public bool IsViewCoordinateSystemVisible
		{
			get => _IsViewCoordinateSystemVisible;
			set => Set( ref _IsViewCoordinateSystemVisible, value );
		}

		public bool IsRotationCenterVisible
		{
			get => _IsRotationCenterVisible;
			set => Set( ref _IsRotationCenterVisible, value );
		}

		public Color4 Background
		{
			get => _Background;
			set => Set( ref _Background, value );
		}

		/// <summary>
		/// The pixel size of the view (set by the view control).
		/// </summary>
		public ViewPort ViewPort
		{
			get => _ViewPort;
			set
			{
				if( Set( ref _ViewPort, value ) )
					OnPropertyChanged( nameof( ViewState ) );
			}
		}

		public ViewState ViewState => new ViewState( CameraState, ViewPort );

		public Transform3 ModelToViewTransform => ViewState.ModelToViewTransform;

		public void RegisterSceneBranches( IEnumerable<SceneBranch> branches )
		{
			foreach( var branch in branches ?? Enumerable.Empty<SceneBranch>() )
				if( branch != null && !_SceneBranches.Contains( branch ) )
					_SceneBranches.Add( branch );
			Invalidate();
		}

		public void UnregisterSceneBranches( IEnumerable<SceneBranch> branches )
		{
			foreach( var branch in branches ?? Enumerable.Empty<SceneBranch>() )
				_SceneBranches.Remove( branch );
			Invalidate();
		}

		public void Invalidate() => Invalidated?.Invoke( this, EventArgs.Empty );

		/// <summary>
		/// The bounds of all visible registered branches.
		/// </summary>
		public AlignedBox ComputeBounds() => new BoundingBoxBuilder( true ).Add( _SceneBranches ).ToBounds();

		public void SetCameraState( CameraState cameraState, bool preserveViewWindow = false, bool preserveRotationCenter = false )
		{
			if( cameraState == null )
				return;
			if( preserveViewWindow )
				cameraState = CameraState.Create( cameraState ).SetViewVolume( CameraState.ViewVolume ).ToCameraState();
			CameraState = cameraState;
			if( !preserveRotationCenter )
				RotationCenter = null;
			Invalidate();
		}

		/// <summary>
		/// Moves the camera so that the whole scene is in view.
		/// </summary>
		public void FitScene( bool preserveViewWindow = false, bool preserveViewDirection = false, bool preserveRotationCenter = false )
		{
			var bounds = ComputeBounds();
			if( !bounds.IsEmpty )
			{
				var camera = preserveViewDirection ? CameraState : CameraStateBuilder.DefaultCameraState;
				CameraState = FitCamera( camera, bounds, preserveViewWindow );
				if( !preserveRotationCenter )
					RotationCenter = bounds.Center;
			}

			Invalidate();
		}

		/// <summary>
		/// The camera that looks at the centre of the bounds along the camera's direction; unless the view window is
		/// kept, the view volume is as wide as the bounds' diameter.
		/// </summary>
		public static CameraState FitCamera( CameraState camera, AlignedBox bounds, bool preserveViewWindow )
		{
			camera = camera ?? CameraStateBuilder.DefaultCameraState;
			if( bounds.IsEmpty )
				return camera;

			var diameter = System.Math.Max( bounds.Diameter, 1e-3f );
			var distance = System.Math.Max( diameter * 2, ( camera.Position - camera.Target ).Length );
			var direction = camera.ViewDirection;
			var position = bounds.Center - direction * distance;
			var builder = CameraState.Create( camera ).SetTarget( bounds.Center ).SetPosition( position );
			if( !preserveViewWindow )
			{
				var half = 0.5f * diameter;
				builder.SetViewVolume( new ViewVolume( -half, half, -half, half, System.Math.Max( 0.1f, distance - diameter ), distance + diameter ) );
			}

			return builder.ToCameraState();
		}

		/// <summary>
		/// True when nothing in the scene is drawn transparent.
		/// </summary>
		public bool IsOpaque()
		{
			return _SceneBranches.All( IsOpaque );
		}

		private static bool IsOpaque( SceneNode node )
		{
			switch( node )
			{
				case SceneBranch branch:
					return branch.ChildNodes.All( IsOpaque );
				case InstancingShapeGroup instancing:
					return IsOpaque( instancing.Appearance ) && instancing.Shapes.All( s => IsOpaque( s.Appearance ) );
				case StaticShapeGroup group:
					return IsOpaque( group.Appearance ) && group.Shapes.All( s => IsOpaque( s.Appearance ) );
				case InstancingShape shape:
					return IsOpaque( shape.Appearance );
				default:
					return true;
			}
		}

		private static bool IsOpaque( Appearance appearance ) => appearance?.Opacity == null || appearance.Opacity == 255;

		protected bool Set<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
		{
			if( EqualityComparer<T>.Default.Equals( field, value ) )
				return false;
			field = value;
			OnPropertyChanged( propertyName );
			return true;
		}

		protected void OnPropertyChanged( string propertyName ) => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );

		public void Dispose()
		{
			_SceneBranches.Clear();
			Editors.Clear();
		}
	}
}
