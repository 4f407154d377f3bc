// Stand-in for the outside scene editors of Zenlelio.DortaRa.SimpleX.Extensions: mouse handlers that rotate, move and
// zoom the view or pick the rotation centre. Plain stand-ins: they keep their settings; there is no mouse input.
using System;
using System.Windows.Input;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public abstract class SceneEditor : IDisposable
	{
		protected SceneEditor( RenderService renderService )
		{
			RenderService = renderService ?? throw new ArgumentNullException( nameof( renderService ) );
		}

		public RenderService RenderService { get; }

		public bool IsActive { get; set; }

		public virtual void Dispose()
		{
			IsActive = false;
		}
	}

	public enum RotationMode
	{
		FreeRotation,
		AxisRotation
	}

	public sealed class ViewTransformEditor : SceneEditor
	{
		public ViewTransformEditor( RenderService renderService, MouseButton trackButton, MouseButton translateButton, MouseButton zoomButton ) : base( renderService )
		{
			TrackButton = trackButton;
			TranslateButton = translateButton;
			ZoomButton = zoomButton;
		}

		public MouseButton TrackButton { get; }
		public MouseButton TranslateButton { get; }
		public MouseButton ZoomButton { get; }

		public RotationMode RotationMode { get; set; }

		/// <summary>
		/// The factor between mouse movement and rotation.
		/// </summary>
		public float Gain { get; set; } = 1f;
	}

	public sealed class RotationCenterEditor : SceneEditor
	{
		public RotationCenterEditor( RenderService renderService ) : base( renderService )
		{
		}
	}
}
