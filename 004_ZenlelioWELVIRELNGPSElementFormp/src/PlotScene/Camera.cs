/*
 * Models a fixed right-handed look-at camera with an orthographic view volume. The view matrix is
 * built once from the position, target and vertical direction. The combined projection-view matrix
 * is rebuilt whenever the view volume is set. SetViewVolume updates the volume and then raises
 * Changed, while the constructor uses the internal setter, so constructing a camera raises no
 * event.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
	public class Camera
	{
		private readonly Matrix3D _ViewMatrix;
		private Matrix3D _ProjectionViewMatrix;

		/// <summary>
		/// Default: a 2×2 volume centred on the origin, with the camera at the origin facing -Z and
		/// -Y as its vertical direction.
		/// </summary>
		public Camera()
			: this(new Rect(-1, -1, 2, 2), new Point3D(0, 0, 0), new Point3D(0, 0, -1), new Vector3D(0, -1, 0))
		{
		}

		public Camera(Rect viewVolume)
			: this(viewVolume, new Point3D(0, 0, 0), new Point3D(0, 0, -1), new Vector3D(0, -1, 0))
		{
		}

		public Camera(Rect viewVolume, Point3D position, Point3D lookAt, Vector3D verticalDirection)
		{
			Position = position;
			LookAt = lookAt;
			VerticalDirection = verticalDirection;

			// Must run before SetViewVolumeInternal, which multiplies by this matrix.
			_ViewMatrix = MatrixHelper.CreateLookAtMatrixRH(Position, LookAt, VerticalDirection);
			SetViewVolumeInternal(viewVolume);
		}

		public Point3D Position { get; }

		public Point3D LookAt { get; }

		public Vector3D VerticalDirection { get; }

		public Rect ViewVolume { get; private set; }

		public event EventHandler<EventArgs> Changed;

		public Matrix3D GetProjectionViewMatrix()
		{
			return _ProjectionViewMatrix;
		}

		public Matrix3D GetViewMatrix()
		{
			return _ViewMatrix;
		}

		public void SetViewVolume(Rect newViewVolume)
		{
			SetViewVolumeInternal(newViewVolume);
			OnChanged(EventArgs.Empty);
		}

		private void SetViewVolumeInternal(Rect newViewVolume)
		{
			ViewVolume = newViewVolume;

			var projectionMatrix = MatrixHelper.CreateOrthoProjectionMatrix3D(ViewVolume);
			_ProjectionViewMatrix = _ViewMatrix * projectionMatrix;
		}

		public Point3D TransformToLookAtCamera(Point3D point)
		{
			return point * _ViewMatrix;
		}

		private void OnChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}
	}
}
