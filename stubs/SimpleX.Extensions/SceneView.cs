// Stand-in for the outside WPF control Zenlelio.DortaRa.SimpleX.Extensions.SceneView that shows a scene view model.
// Plain stand-in: it passes its size to the view model; it draws nothing.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public class SceneView : Control
	{
		public static readonly DependencyProperty SceneViewModelProperty = DependencyProperty.Register( nameof( SceneViewModel ), typeof( SceneViewModel ), typeof( SceneView ), new PropertyMetadata( null ) );

		public SceneViewModel SceneViewModel
		{
			get => (SceneViewModel)GetValue( SceneViewModelProperty );
			set => SetValue( SceneViewModelProperty, value );
		}

		protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
		{
			base.OnRenderSizeChanged( sizeInfo );
			if( SceneViewModel != null && sizeInfo.NewSize.Width >= 1 && sizeInfo.NewSize.Height >= 1 )
				SceneViewModel.ViewPort = new ViewPort( (uint)sizeInfo.NewSize.Width, (uint)sizeInfo.NewSize.Height );
		}
	}
}
