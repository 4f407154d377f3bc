// Stand-in for the outside extension methods Zenlelio.DortaRa.SimpleX.Extensions.CameraStateExtensions.
using System.Windows;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public static class CameraStateExtensions
	{
		/// <summary>
		/// The camera state that shows only the trimming rectangle (relative coordinates 0..1 of the untrimmed image) of a
		/// view with the given aspect ratio (width / height).
		/// </summary>
		public static CameraState ApplyTrimming( CameraState cameraState, Rect trimmingRect, double originalAspectRatio )
		{
			if( cameraState == null || trimmingRect.IsEmpty || trimmingRect.Width <= 0 || trimmingRect.Height <= 0 )
				return cameraState;

			var v = cameraState.ViewVolume;
			var width = v.WidthX;
			var height = originalAspectRatio > 0 ? (float)( width / originalAspectRatio ) : v.WidthY;
			var cy = 0.5f * ( v.MinY + v.MaxY );
			var minX = v.MinX + (float)trimmingRect.Left * width;
			var maxX = v.MinX + (float)trimmingRect.Right * width;
			var top = cy + 0.5f * height;
			var maxY = top - (float)trimmingRect.Top * height;
			var minY = top - (float)trimmingRect.Bottom * height;
			return CameraState.Create( cameraState ).SetViewVolume( new ViewVolume( minX, maxX, minY, maxY, v.MinZ, v.MaxZ ) ).ToCameraState();
		}
	}
}
