/*
 * Floating editor model for the image elements in the selection. Each command raises a pre-action,
 * applies its change to every ImageElement in Elements, then raises a post-action. The read-only
 * properties report crop and mirror state from the last image. OnModelChanged subscribes to each
 * image's Changed event, so image changes raise a property change named OnModelChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
	public class ImageElementFloatyViewModel : FloatyBaseViewModel
	{
		public static readonly string CropText = ResourceHelper.Get<ImageElementFloatyViewModel>("Crop");
		public static readonly string ResetCropText = ResourceHelper.Get<ImageElementFloatyViewModel>("ResetCrop");
		public static readonly string RestoreAspectText = ResourceHelper.Get<ImageElementFloatyViewModel>("RestoreAspect");
		public static readonly string MirrorHorinzontallyText = ResourceHelper.Get<ImageElementFloatyViewModel>("MirrorHorizontally");
		public static readonly string MirrorVerticallyText = ResourceHelper.Get<ImageElementFloatyViewModel>("MirrorVertically");

		/// <summary>
		/// Each read of a command property creates a new RelayCommand. Crop can execute only while
		/// Images.IsSingle() is true.
		/// </summary>
		public ICommand CropCommand => new RelayCommand(ExecuteCrop, () => Images.IsSingle());
		public ICommand MirrorHorizontallyCommand => new RelayCommand(ExecuteMirrorHorizontally);
		public ICommand MirrorVerticallyCommand => new RelayCommand(ExecuteMirrorVertically);
		public ICommand ResetCropCommand => new RelayCommand(ExecuteResetCrop);
		public ICommand RestoreAspectCommand => new RelayCommand(ExecuteRestoreAspect);

		public virtual bool CanCrop => true;

		/// <summary>
		/// Image is the last image in the selection, or null when there is none; the mirror flags
		/// read from it.
		/// </summary>
		public ImageElement Image => Images.LastOrDefault();

		public IEnumerable<ImageElement> Images => Elements.OfType<ImageElement>();

		public bool IsCropping => Images.IsSingle() && ((ImageModificationHelper)Image.ModificationHelper).TrimmingMode;
		public bool IsMirroredHorizontally => Image.Transform.MirrorH;
		public bool IsMirroredVertically => Image.Transform.MirrorV;

		private void ExecuteCrop()
		{
			// Crop uses UndoRedoHint.None going in and commit false with no label going out,
			// unlike the other commands, which use SingleElements and commit true.
			OnPreAction(CropText, UndoRedoHint.None);

			// IsCropping is read again for every image, so the new trimming mode is the inverse of
			// the single image's current state.
			foreach (var item in Images)
			{
				((ImageModificationHelper)item.ModificationHelper).TrimmingMode = !IsCropping;
				item.Page?.OnChildChanged(item, new PropertyChangedEventArgs("TrimmingMode"));
			}

			OnPostAction(null, false);
		}

		private void ExecuteMirrorHorizontally()
		{
			OnPreAction(MirrorHorinzontallyText, UndoRedoHint.SingleElements);

			foreach (var item in Images)
			{
				// Each image's flag is flipped on its own, so a selection with mixed states stays
				// mixed, just inverted.
				item.Transform.MirrorH = !item.Transform.MirrorH;
			}

			OnPostAction(null, true);
		}
		private void ExecuteMirrorVertically()
		{
			OnPreAction(MirrorVerticallyText, UndoRedoHint.SingleElements);

			foreach (var item in Images)
			{
				item.Transform.MirrorV = !item.Transform.MirrorV;
			}

			OnPostAction(null, true);
		}

		private void ExecuteResetCrop()
		{
			OnPreAction(ResetCropText, UndoRedoHint.SingleElements);

			// For each image, trimming mode is switched off before ResetTrim runs.
			foreach (var item in Images)
			{
				((ImageModificationHelper)item.ModificationHelper).TrimmingMode = false;
				item.ResetTrim();
			}

			OnPostAction(null, true);
		}

		private void ExecuteRestoreAspect()
		{
			OnPreAction(RestoreAspectText, UndoRedoHint.SingleElements);

			foreach (var item in Images)
			{
				item.RestoreOriginalAspectRatio();
			}

			OnPostAction(null, true);
		}

		/// <summary>
		/// A handler is attached to each image's Changed event on every assignment of Elements, and
		/// none is detached here.
		/// </summary>
		protected override void OnModelChanged(IEnumerable<Element> elements)
		{
			foreach (var item in elements.OfType<ImageElement>())
			{
				item.Changed
					+= (_, __) => RaisePropertyChanged("OnModelChanged");
			}
		}
	}
}
