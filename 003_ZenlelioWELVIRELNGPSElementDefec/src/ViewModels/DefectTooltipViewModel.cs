/*
 * Shows a zoomable detail view of one defect. It crops the section image around the defect, adds a
 * colored overlay, and lists the defect's properties sorted by name. Zoom runs from 0 to 1 and
 * maps linearly to a square crop side. Zoom 0 gives MaximumImageSize and zoom 1 gives
 * MinimumImageSize (16). Each change to Zoom rebuilds both images through DefectHelper. The
 * starting zoom comes from the defect's own bounds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.Volume;
using Zenlelio.DortaRa.SimpleX;
using Color = System.Windows.Media.Color;
using ICommand = Zenlelio.WELVIREL.PiWeb.UI.Commanding.ICommand;
using Property = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property;
using Math = System.Math;


namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels
{
	public class DefectTooltipViewModel : ViewModelBase
	{
		#region Fields

		private readonly DefectItem _Defect;
		private readonly Direction _Direction;
		/// <summary>
		/// Full image the crops are taken from; the constructor rejects null.
		/// </summary>
		private readonly BitmapSource _SourceImage;
		private readonly Color _Color;

		private BitmapSource _Source;
		private BitmapSource _Overlay;
		private double _Zoom;

		#endregion

		#region Constructors and Destructors

		public DefectTooltipViewModel(DefectItem defect, BitmapSource sourceImage, Color color, Direction direction, DefectImageType imageType)
		{
			_SourceImage = sourceImage ?? throw new ArgumentNullException(nameof(sourceImage));
			_Color = color;
			_Defect = defect;
			_Direction = direction;
			ImageType = imageType;

			// A missing nominal size counts as 1 on that axis.
			var sizeX = defect.Plot.Nominal?.Size?.X ?? 1;
			var sizeY = defect.Plot.Nominal?.Size?.Y ?? 1;
			var sizeZ = defect.Plot.Nominal?.Size?.Z ?? 1;
			// The largest crop side is the bigger plot extent on the two axes across the viewing
			// direction. Any direction other than X or Y is treated as Z.
			switch (direction)
			{
				case Direction.X:
					//X
					MaximumImageSize = Math.Max(sizeY, sizeZ);

					break;
				case Direction.Y:
					//Y
					MaximumImageSize = Math.Max(sizeX, sizeZ);

					break;
				default:
					//Z
					MaximumImageSize = Math.Max(sizeX, sizeY);

					break;
			}

			//Calculate zoom
			var bounds = DefectHelper.GetDetailImageBounds(new[] { defect }, _Direction, sourceImage.PixelWidth, sourceImage.PixelHeight);
			var maxBounds = Math.Max(bounds.Width, bounds.Height);
			// This zoom makes the crop side equal to the defect extent plus 2. With max 200 and
			// extent 50, zoom = -148 / -184 ≈ 0.804, and the side is 200 - 0.804 × 184 ≈ 52. If
			// the extent is above max - 2, the zoom clamps to 0.
			ApplyZoom((maxBounds - MaximumImageSize + 2) / (MinimumImageSize - MaximumImageSize));
			// Properties are wrapped in a default collection view, so sorting by Name applies
			// without reordering the source list.
			PlotProperties = CollectionViewSource.GetDefaultView(defect.Defect.Properties.Select(p => new PlotPropertyViewModel(p)).ToList());
			PlotProperties.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
			UpdateImage();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Each button steps zoom by 0.1, and ApplyZoom clamps the result to the range 0 to 1.
		/// </summary>
		public ICommand IncreaseImageSizeCommand => new Command(() => ApplyZoom(Zoom + .1));

		public ICommand DecreaseImageSizeCommand => new Command(() => ApplyZoom(Zoom - .1));

		public ICommand ApplyMouseWheelZoomCommand => new Command<MouseWheelEventArgs>(ExecuteApplyMouseWheelZoomCommand);

		public DefectImageType ImageType { get; }

		public double MaximumImageSize { get; }

		public double MinimumImageSize { get; } = 16;


		public double Zoom
		{
			get => _Zoom;
			set
			{
				// Set reports whether the value changed, so an unchanged zoom skips the image
				// rebuild.
				if (Set(ref _Zoom, value))
					UpdateImage();
			}
		}

		public ICollectionView PlotProperties { get; }

		public BitmapSource Source
		{
			get => _Source;
			set => Set(ref _Source, value);
		}
		public BitmapSource Overlay
		{
			get => _Overlay;
			set => Set(ref _Overlay, value);
		}

		public double PositionX => _Defect.Defect.Position.X;

		public double PositionY => _Defect.Defect.Position.Y;

		public double PositionZ => _Defect.Defect.Position.Z;

		public double SizeX => _Defect.Defect.Size.X;

		public double SizeY => _Defect.Defect.Size.Y;

		public double SizeZ => _Defect.Defect.Size.Z;

		#endregion

		#region Non-Public Methods

		private void ExecuteApplyMouseWheelZoomCommand(MouseWheelEventArgs args)
		{
			// Only the wheel direction counts. A zero delta leaves the event unhandled.
			var sign = args.Delta.CompareTo(0);
			if (sign == -1)
			{
				ApplyZoom(Zoom - 0.1);
				args.Handled = true;
			}
			else if (sign == 1)
			{
				ApplyZoom(Zoom + 0.1);
				args.Handled = true;
			}
		}

		private void ApplyZoom(double zoom)
		{
			Zoom = Zoom = Math.Min(1.0, Math.Max(0.0, zoom));
		}

		private void UpdateImage()
		{
			var imageWidth = _SourceImage.PixelWidth;
			var imageHeight = _SourceImage.PixelHeight;
			// The side is truncated to an int. For example, max 200 at zoom 0.5 gives 200 - 0.5 ×
			// 184 = 108.
			int size = (int)(MaximumImageSize - (Zoom * (MaximumImageSize - MinimumImageSize)));
			var bounds = DefectHelper.GetDetailImageBounds(new[] { _Defect }, _Direction, imageWidth, imageHeight, size, size);

			// The overlay and the crop share the same bounds, so they line up pixel for pixel.
			var overlay = DefectHelper.CreateDetailImage(new[] { _Defect }, _Direction, null, imageWidth, imageHeight, bounds, _Color);
			var source = new CroppedBitmap(_SourceImage, bounds);

			Overlay = overlay;
			Source = source;
		}

		#endregion
	}
}
