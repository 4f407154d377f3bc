// Stand-in for the outside render service of Zenlelio.DortaRa.SimpleX.Extensions. Plain stand-in: there is no renderer;
// "rendering" gives a blank (background-coloured) bitmap of the requested size together with the view that would have
// been used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public class RenderService : IDisposable
	{
		public RenderService() : this( new RenderDevice() )
		{
		}

		public RenderService( RenderDevice renderDevice )
		{
			RenderDevice = renderDevice ?? throw new ArgumentNullException( nameof( renderDevice ) );
		}

		public RenderDevice RenderDevice { get; }

		/// <summary>
		/// The image of the scene view model's current view.
		/// </summary>
		public RenderResult TakeScreenShot( SceneViewModel sceneViewModel, Color background, Size size )
		{
			if( sceneViewModel == null )
				throw new ArgumentNullException( nameof( sceneViewModel ) );
			var viewPort = ToViewPort( size );
			return new RenderResult( CreateBlankBitmap( viewPort, background ), new ViewState( sceneViewModel.CameraState, viewPort ) );
		}

		/// <summary>
		/// The image of the given scene, with a camera that fits the scene.
		/// </summary>
		public RenderResult RenderBitmap( IEnumerable<SceneNode> scene, Size size, Color background )
		{
			var viewPort = ToViewPort( size );
			var camera = SceneViewModel.FitCamera( CameraStateBuilder.DefaultCameraState, new BoundingBoxBuilder( true ).Add( scene ?? Enumerable.Empty<SceneNode>() ).ToBounds(), false );
			return new RenderResult( CreateBlankBitmap( viewPort, background ), new ViewState( camera, viewPort ) );
		}

		private static ViewPort ToViewPort( Size size ) => new ViewPort( (uint)System.Math.Max( 1, System.Math.Round( size.Width ) ), (uint)System.Math.Max( 1, System.Math.Round( size.Height ) ) );

		private static BitmapSource CreateBlankBitmap( ViewPort viewPort, Color background )
		{
			var width = (int)viewPort.Width;
			var height = (int)viewPort.Height;
			var pixels = new byte[width * height * 4];
			for( var i = 0; i < pixels.Length; i += 4 )
			{
				pixels[i] = background.B;
				pixels[i + 1] = background.G;
				pixels[i + 2] = background.R;
				pixels[i + 3] = background.A;
			}

			return BitmapSource.Create( width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4 );
		}

		public void Dispose() => RenderDevice.Dispose();
	}

	public sealed class RenderResult
	{
		public RenderResult( BitmapSource bitmapSource, ViewState viewState )
		{
			BitmapSource = bitmapSource;
			ViewState = viewState;
		}

		public BitmapSource BitmapSource { get; }

		public ViewState ViewState { get; }
	}
}
