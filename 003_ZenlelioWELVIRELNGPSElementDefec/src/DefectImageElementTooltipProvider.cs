/*
 * Builds the tooltip for one defect of a defect image element. GetTooltip looks up the element's
 * measurements and picks the one that matches the defect's measurement. It takes the measured
 * value of the defect's characteristic from it and hands everything to a nested creator. The
 * creator adds a cut-out image in front of the shared defect tooltip entries. That image is a grid
 * of two bound images, source and overlay, both drawn from a DefectTooltipViewModel built from the
 * element's image, the defect colour, the direction and the image type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Tooltip of one defect of a defect image: the cut-out of the image around the defect with the
	/// defect drawn over it, then the defect's bounds, characteristic and properties.
	/// </summary>
	public class DefectImageElementTooltipProvider : DefectTooltipProvider<DefectImageElement>
	{
		public DefectImageElementTooltipProvider(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService)
			: base(inspectionPlanService, dataBindingService, measurementService) { }

		protected override ElementTooltip GetTooltip(DefectItem defect)
		{
			// Without a defect, no tooltip is shown.
			if (defect is null)
			{
				return null;
			}

			var measurements = MeasurementService.GetMeasurements(TooltipElement);
			var measurement = GetMatchingMeasurement(measurements, defect.MeasurementUuid);
			// When no measurement matches, the value is null, and both are passed on to the
			// creator as null.
			var measurementValue = measurement?[defect.CharacteristicUuid];

			var tooltipCreator = new DefectImageElementTooltipCreator(TooltipElement, defect, measurementValue, measurement, InspectionPlanService, DataBindingService);

			return new ElementTooltip(tooltipCreator.CreateTooltipCollection(), tooltipCreator.CreateTitle(), tooltipCreator.CreateExtension(), SizeToContent.Height, 320, 480);
		}

		private class DefectImageElementTooltipCreator : DefectTooltipCreator<DefectImageElement>
		{
			public DefectImageElementTooltipCreator(DefectImageElement element, DefectItem item, MeasurementValue value, GroupedMeasurement measurement, IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService)
				: base(element, item, value, measurement, inspectionPlanLookupService, dataBindingService)
			{
			}

			protected override List<ITooltipEntry> CreateEntries()
			{
				var entries = base.CreateEntries();

				var image = CreateDefectImage();
				if (image != null)
				{
					// Inserted at index 0 so that the image comes before all entries of the base
					// creator.
					entries.Insert(0, image);
				}

				return entries;
			}

			/// <summary>
			/// Only bitmaps are cut out; vector images and missing images give no image entry.
			/// </summary>
			private ITooltipEntry CreateDefectImage()
			{
				if (!(Element.GetImageSource(Item, out _) is BitmapSource source))
				{
					return null;
				}

				var viewModel = new DefectTooltipViewModel(Item, source, Element.GetDefectColor(Item), Element.Direction, Element.DefectImageType);

				var images = new Grid { DataContext = viewModel };
				images.Children.Add(CreateImage(nameof(DefectTooltipViewModel.Source)));
				images.Children.Add(CreateImage(nameof(DefectTooltipViewModel.Overlay)));

				// Volume slices run with Y upward, as in the element itself.
				if (viewModel.ImageType == DefectImageType.Volume)
				{
					// Mirroring the whole grid flips the source and the overlay together, so they
					// stay aligned.
					images.LayoutTransform = new ScaleTransform(1, -1);
				}

				return new TooltipControl(DefectTooltipFactory.DefectImage, new ContentControl { Content = images, Width = 160, Height = 160 });
			}

			private static Image CreateImage(string sourcePath)
			{
				var image = new Image { Stretch = Stretch.Uniform };
				// Nearest-neighbour scaling keeps single pixels sharp when the image is scaled to
				// fit the 160 × 160 box.
				RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
				// Each image binds by name to a property of the grid's data context, which is the
				// view model.
				image.SetBinding(Image.SourceProperty, new Binding(sourcePath));
				return image;
			}
		}
	}
}
