/*
 * Wraps a BrushStyle as a preview model whose Brush property calls Model.CreateBrush on every
 * read.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class BrushStylePreviewModel : ViewModelBase<BrushStyle>, IPreviewModel
	{
		public BrushStylePreviewModel(BrushStyle brushStyle) : base(brushStyle)
		{

		}

		public System.Windows.Media.Brush Brush => Model.CreateBrush();
	}
}
