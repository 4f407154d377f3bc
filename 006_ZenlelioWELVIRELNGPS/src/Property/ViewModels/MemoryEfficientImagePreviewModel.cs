/*
 * Wraps an image as a list entry with a 16-by-16 drawn thumbnail, blanking any name containing
 * "MemoryEfficientImage", and keeps the image so a picked entry can be written back.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Windows;

	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	public class MemoryEfficientImagePreviewModel : PreviewModel
	{
		public MemoryEfficientImagePreviewModel(MemoryEfficientImage model, string name)
			: base(name?.Contains("MemoryEfficientImage") == true ? "" : name, MemoryEfficientImagePropertyViewModel.MakeImage(model, new Size(16, 16)))
		{
			Model = model;
		}

		public MemoryEfficientImage Model { get; }
	}
}
