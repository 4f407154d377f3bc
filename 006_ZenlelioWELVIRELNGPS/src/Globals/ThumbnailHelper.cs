/*
 * Produces thumbnail images: it renders a Page to PNG through a WPF presenter, draws an
 * exception's text into an error bitmap, and rescales stored thumbnail streams. Page rendering
 * runs on the presenter's dispatcher thread. It draws the page plus any interactive elements,
 * replayed from an in-memory XPS round trip, into one clipped drawing, rasterizes it, and then
 * restores the presenter's layout. AdjustSize fits sizes to an aspect ratio.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using log4net;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Size = System.Windows.Size;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	public static class ThumbnailHelper
	{
		#region Methods

		public static MemoryEfficientImage RenderPageThumbnail(Page page)
		{
			// Converts the paper size in inches to pixels at the global DPI, truncating; for
			// example 8.5 in at 96 dpi gives 816.
			int width = (int)(page.PaperSize.AsInch.Width * Globals.DpiX);
			int height = (int)(page.PaperSize.AsInch.Height * Globals.DpiY);
			return RenderPageThumbnail(page, new System.Drawing.Size(width, height), ImageFitType.FitAndCrop);
		}

		#region RenderPageThumbnail

		public static MemoryEfficientImage RenderPageThumbnail(Page page, System.Drawing.Size thumbnailSize, ImageFitType fit, bool border = true, Color? backColor = null)
		{
			var actualBackColor = backColor ?? Color.White;

			if (page == null)
			{
				throw new ArgumentNullException(nameof(page));
			}

			using (var presenter = new AutoInitializeInteractiveElementReportPagePresenter(page, ReportRenderOptions.Thumbnail, false))
			{
				// WPF objects may only be used on their dispatcher's thread, so a call from
				// another thread is marshalled there with a blocking Invoke.
				if (presenter.Dispatcher.CheckAccess())
				{
					return RenderPageThumbnailInternal(presenter, page, thumbnailSize, fit, border, actualBackColor);
				}
				return (MemoryEfficientImage)presenter.Dispatcher.Invoke(new Func<ReportPagePresenter, Page, System.Drawing.Size, ImageFitType, bool, Color, MemoryEfficientImage>(RenderPageThumbnailInternal), presenter, page, thumbnailSize, fit, border, backColor);
			}
		}

		private static MemoryEfficientImage RenderPageThumbnailInternal(ReportPagePresenter presenter, Page page, System.Drawing.Size thumbnailSize, ImageFitType fit, bool border, Color backColor)
		{
			var aspectRatio = page.PaperSize.Width / page.PaperSize.Height;
			double width = thumbnailSize.Width;
			double height = thumbnailSize.Height;
			var size = AdjustSize(aspectRatio, width, height);
			// Only FitAndCrop shrinks the target to the page ratio; for example, 256×256 for a
			// 210×297 mm page gives 182×256, since 256×0.707 rounds up to 182.
			if (fit == ImageFitType.FitAndCrop)
			{
				width = size.Width;
				height = size.Height;
			}

			var originalSize = presenter.DesiredSize;
			// Only measure if the presenter has no valid measure or no valid desired size yet.
			if (!presenter.IsMeasureValid || (presenter.DesiredSize.Width.IsLessThanOrEqualTo(0) || presenter.DesiredSize.Height.IsLessThanOrEqualTo(0)))
			{
				presenter.Measure(new Size(width, height));
				presenter.Arrange(new Rect(0, 0, width, height));
				presenter.UpdateLayout();
			}

			try
			{
				var drawingGroup = new DrawingGroup();
				using (DrawingContext dc = drawingGroup.Open())
				{
					// Clips to the paper area: each side is rounded to whole millimetres and
					// converted to 96-per-inch units, so 210 mm becomes about 793.7.
					dc.PushClip(new RectangleGeometry(new Rect(0, 0, (int)(0.5 + page.PaperSize.AsMm.Width) * (96.0 / 25.4), (int)(0.5 + page.PaperSize.AsMm.Height) * (96.0 / 25.4))));

					Drawing pageDrawing = presenter.GetReportPageDrawing();
					if (pageDrawing != null)
					{
						dc.DrawDrawing(pageDrawing);
					}

					if (presenter.HasInteractiveElements)
					{
						HandleInteractiveElements(dc, presenter.RootCanvas);
					}

					dc.Pop();
				}
				var visual = new System.Windows.Controls.Image { Stretch = Stretch.Uniform };
				visual.BeginInit();
				visual.Source = new DrawingImage(drawingGroup);
				visual.EndInit();
				visual.Measure(new Size(width, height));
				visual.Arrange(new Rect(0, 0, width, height));
				visual.UpdateLayout();

				// At 96 dpi one device-independent unit equals one pixel, so the bitmap is
				// width×height pixels after truncation to int.
				var bmpRender = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
				bmpRender.Render(visual);

				return MemoryEfficientImage.Create(bmpRender.EncodeBitmap(new PngBitmapEncoder()), page.PageDescription + ".png");
			}
			finally
			{
				// Runs even when rendering throws, so the presenter is not left laid out at
				// thumbnail size.
				presenter.Measure(originalSize);
				presenter.Arrange(new Rect(0, 0, originalSize.Width, originalSize.Height));
				presenter.UpdateLayout();
			}
		}

		private static void HandleInteractiveElements(DrawingContext dc, System.Windows.Controls.Panel visual)
		{
			// To prevent any issues regarding links we redirect it to a MemoryPackage
			// (there are issues with not unique strings which can lead to duplicated links)
			Uri memoryPackageUri = new Uri("memorystream://xpsserialization_" + Guid.NewGuid() + ".xps");

			using (MemoryStream stream = new MemoryStream())
			{
				// Create in-memory package
				Package memoryUrlPackage = Package.Open(stream, FileMode.Create);
				// Registering the package under this unique URI lets XpsDocument resolve it by
				// name; the finally block removes the entry again.
				PackageStore.AddPackage(memoryPackageUri, memoryUrlPackage);

				try
				{
					using (XpsDocument xpsDocument = new XpsDocument(memoryUrlPackage, System.IO.Packaging.CompressionOption.NotCompressed, memoryPackageUri.ToString()))
					{
						var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
						// Serializes the panel to a fixed page; the visuals on page 0 are read
						// back and their drawings are replayed into dc.
						xpsDocumentWriter.Write(visual);

						foreach (var child in ((FixedPage)xpsDocument.GetFixedDocumentSequence().DocumentPaginator.GetPage(0).Visual).Children)
						{
							HandleChildVisuals(dc, (Visual)child);
						}
					}
				}
				finally
				{
					// Remove memory package
					PackageStore.RemovePackage(memoryPackageUri);
				}
			}
		}

		/// <summary>
		/// Replays a visual tree depth first: for each child it pushes the child's transform and
		/// clip, draws the child, recurses, then pops exactly what it pushed.
		/// </summary>
		private static void HandleChildVisuals(DrawingContext dc, Visual visual)
		{
			int childCount = VisualTreeHelper.GetChildrenCount(visual);
			for (int i = 0; i < childCount; i++)
			{
				var child = VisualTreeHelper.GetChild(visual, i) as Visual;
				if (child == null)
				{
					continue;
				}

				var transform = VisualTreeHelper.GetTransform(child);
				if (transform != null)
				{
					dc.PushTransform(transform);
				}


				var geometry = VisualTreeHelper.GetClip(child);
				if (geometry != null)
				{
					dc.PushClip(geometry);
				}

				var drawing = VisualTreeHelper.GetDrawing(child);
				if (drawing != null)
				{
					dc.DrawDrawing(drawing);
				}

				HandleChildVisuals(dc, child);

				if (transform != null)
				{
					dc.Pop();
				}

				if (geometry != null)
				{
					dc.Pop();
				}
			}
		}

		#endregion

		#region RenderErrorThumbnail

		public static MemoryEfficientImage RenderErrorThumbnail(Exception ex, System.Drawing.Size thumbnailSize, string thumbnailName)
		{
			// Builds a GDI+ bitmap of the requested size with a red outline and the full exception
			// text wrapped inside it.
			Bitmap bm = new Bitmap(thumbnailSize.Width, thumbnailSize.Height);
			using (var g = Graphics.FromImage(bm))
			{
				using (var f = new Font(System.Drawing.FontFamily.GenericSansSerif, 10))
				using (var p = new System.Drawing.Pen(Color.Red, 0))
				{
					// A zero-width pen draws one pixel; subtracting 1 keeps the right and bottom
					// edges inside the bitmap.
					g.DrawRectangle(p, 0, 0, bm.Width - 1, bm.Height - 1);
					g.DrawString(ex.ToString(), f, p.Brush, new RectangleF(0, 0, bm.Width, bm.Height));
				}
			}

			return MemoryEfficientImage.Create(bm, thumbnailName + ".bmp");
		}

		#endregion

		#region ScaleThumbnail

		/// <summary>
		/// Returns null for a null stream and decodes the stream unchanged when no size is given;
		/// otherwise it scales with ScaleThumbnailWpf and decodes the PNG result as a GDI+ Bitmap.
		/// </summary>
		public static Bitmap ScaleThumbnail(Stream thumbnailStream, Size recommendedSize, ImageFitType fit)
		{
			if (thumbnailStream == null)
			{
				return null;
			}

			if (recommendedSize == Size.Empty)
			{
				return (Bitmap)Image.FromStream(thumbnailStream);
			}
			var encoder = new PngBitmapEncoder();
			return (Bitmap)Image.FromStream(new ChunkedMemoryStream(ScaleThumbnailWpf(thumbnailStream, recommendedSize, fit).EncodeBitmap(encoder)));
		}

		public static BitmapSource ScaleThumbnailWpf(Stream thumbnailStream, Size recommendedSize, ImageFitType fit)
		{
			if (thumbnailStream == null)
			{
				return null;
			}

			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			// With no cache the bitmap reads from the stream on demand, so the stream must stay
			// readable while the bitmap is in use.
			bitmap.CacheOption = BitmapCacheOption.None;
			bitmap.StreamSource = thumbnailStream;
			bitmap.EndInit();

			RenderOptions.SetEdgeMode(bitmap, EdgeMode.Aliased);
			RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.HighQuality);
			// no recommended size -> no scaling -> we have a full blongen png
			if (recommendedSize == Size.Empty)
			{
				return bitmap;
			}

			// first convert the image to a drawing
			double width = bitmap.Width;
			double height = bitmap.Height;

			// FitAndCrop sizes the canvas to the fitted image; other fits keep the full box and
			// centre the image. A 400×300 image in 200×200 fits as 200×150 and is offset by (0,
			// 25).
			Size size = AdjustSize(width / height, recommendedSize.Width, recommendedSize.Height);
			Size adjusted = fit == ImageFitType.FitAndCrop ? size : new Size(recommendedSize.Width, recommendedSize.Height);

			var drawingGroup = new DrawingGroup();
			using (DrawingContext dc = drawingGroup.Open())
			{
				dc.DrawRectangle(Brushes.White, null, new Rect(adjusted));
				dc.PushTransform(new TranslateTransform((adjusted.Width - size.Width) / 2, (adjusted.Height - size.Height) / 2));
				dc.DrawImage(bitmap, new Rect(size));
				dc.Pop();
			}
			return drawingGroup.ToBitmap((int)adjusted.Width, (int)adjusted.Height, 96, 96);
		}

		public static BitmapSource GetThumbnailWpf(string fileName, Size recommendedSize, ImageFitType fit = ImageFitType.FitAndCenter)
		{
			BitmapSource bmp;
			try
			{
				bmp = ScaleThumbnailWpf(ReportHelper.GetPreviewThumbnailChunkedMemoryStream(fileName), recommendedSize, fit);
				bmp.Freeze();
			}
			catch (Exception e)
			{
				// Any failure is logged and reported as a null result instead of an exception.
				bmp = null;
				var logger = LogManager.GetLogger("ThumbnailHelper");
				logger.Error($"Unable to generate preview image for file '{fileName}'", e);
			}

			return bmp;
		}
		#endregion
		#endregion

		#region Helper
		
		/// <summary>
		/// Adjusts width and height to keep aspect ratio, while example width stays the same, we adjust height
		/// </summary>
		private static Size AdjustSize(double ratio, double width, double height)
		{
			// A non-positive ratio or side is returned as given, which also avoids dividing by
			// zero.
			if (ratio.IsLessThanOrEqualTo(0) || width.IsLessThanOrEqualTo(0) || height.IsLessThanOrEqualTo(0))
			{
				return new Size(width, height);
			}

			// If the box is wider than the ratio, width is cut to height×ratio; otherwise height
			// is cut to width/ratio, rounded up so the fitted side never falls short by a
			// fraction.
			if ((width / height).IsGreaterThan(ratio))
			{
				width = Math.Ceiling(height * ratio);
			}
			else
			{
				height = Math.Ceiling(width / ratio);
			}

			return new Size(width, height);
		}
		#endregion
	}
}
