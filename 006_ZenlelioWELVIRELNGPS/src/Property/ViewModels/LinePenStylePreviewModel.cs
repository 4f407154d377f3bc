/*
 * Holds what a pen style preview needs: the pen style as the model, optional start and end caps,
 * and the width editor borrowed from a PenStylePropertyViewModel. WidthEditor stays null if no
 * view model is passed in.
 */
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class LinePenStylePreviewModel : ViewModelBase<PenStyle>, IPreviewModel
	{
		public LineCap StartCap { get; }

		public LineCap EndCap { get; }

		public EditorViewModel WidthEditor { get; }

		public LinePenStylePreviewModel(PenStyle penStyle, LineCap startCap = null, LineCap endCap = null, PenStylePropertyViewModel penStyleViewModel = null)
			: base(penStyle)
		{
			StartCap = startCap;
			EndCap = endCap;
			if (penStyleViewModel != null)
			{
				WidthEditor = penStyleViewModel.WidthEditor;
			}
		}
	}
}
