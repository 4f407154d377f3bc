using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Writes images of CAD scenes that carry their SELRITRA description: the model-to-view matrix
	/// and the CAD information, as the PNG text entry "Description" that MemoryEfficientImage reads
	/// back.
	/// </summary>
	public static class SelritraTools
	{
		/// <summary>
		/// Encodes <paramref name="image"/> as PNG into <paramref name="target"/>, with the SELRITRA
		/// description of a CAD model seen through <paramref name="modelToViewTransform"/>.
		/// </summary>
		public static void CreatePngSelritraImage(BitmapSource image, Transform3 modelToViewTransform, Stream target)
		{
			CreatePngSelritraImage(image, modelToViewTransform, target, SelritraType.CadModel);
		}

		/// <summary>
		/// Takes a screenshot of <paramref name="sceneView"/> in the size of its view port and encodes it as PNG with
		/// its SELRITRA description into <paramref name="target"/>.
		/// </summary>
		public static void CreatePngSelritraImage(RenderService renderService, SceneViewModel sceneView, Stream target, SelritraType type)
		{
			if (sceneView == null) throw new ArgumentNullException(nameof(sceneView));

			var viewPort = sceneView.ViewState.ViewPort;
			CreatePngSelritraImage(renderService, sceneView, target, new System.Drawing.Size((int)viewPort.Width, (int)viewPort.Height), type);
		}

		/// <summary>
		/// Takes a screenshot of <paramref name="sceneView"/> of <paramref name="imageSize"/> pixels and encodes it as
		/// PNG with its SELRITRA description into <paramref name="target"/>.
		/// </summary>
		public static void CreatePngSelritraImage(RenderService renderService, SceneViewModel sceneView, Stream target, System.Drawing.Size imageSize, SelritraType type)
		{
			if (renderService == null) throw new ArgumentNullException(nameof(renderService));

			var screenShot = renderService.TakeScreenShot(sceneView, Colors.Transparent, new Size(imageSize.Width, imageSize.Height));
			CreatePngSelritraImage(screenShot.BitmapSource, screenShot.ViewState.ModelToViewTransform, target, type);
		}

		/// <summary>
		/// The pixel size of a screenshot with the given aspect ratio (width / height), whose longer side has
		/// <see cref="ScreenShotResolution"/> pixels.
		/// </summary>
		public static System.Drawing.Size GetScreenShotSize(double aspectRatio)
		{
			if (!(aspectRatio > 0) || double.IsInfinity(aspectRatio))
				aspectRatio = 1;

			return aspectRatio >= 1
				? new System.Drawing.Size(ScreenShotResolution, System.Math.Max(1, (int)System.Math.Round(ScreenShotResolution / aspectRatio)))
				: new System.Drawing.Size(System.Math.Max(1, (int)System.Math.Round(ScreenShotResolution * aspectRatio)), ScreenShotResolution);
		}

		/// <summary>The pixels of the longer side of a screenshot that an image element is made from.</summary>
		private const int ScreenShotResolution = 2048;

		private static void CreatePngSelritraImage(BitmapSource image, Transform3 modelToViewTransform, Stream target, SelritraType type)
		{
			if (image == null) throw new ArgumentNullException(nameof(image));
			if (target == null) throw new ArgumentNullException(nameof(target));

			var selritra = new SELRITRA();
			selritra.CAD.Type = type;
			selritra.CAD.Datum = DateTime.Now.ToString("yyyy-MM-dd");
			selritra.CAD.DatumSpecified = true;

			// Aij is row i, column j of the transform; the reader turns it into WPF's row-vector
			// layout again.
			var matrix = selritra.View.Matrix;
			matrix.A11 = modelToViewTransform[0, 0]; matrix.A12 = modelToViewTransform[0, 1]; matrix.A13 = modelToViewTransform[0, 2]; matrix.A14 = modelToViewTransform[0, 3];
			matrix.A21 = modelToViewTransform[1, 0]; matrix.A22 = modelToViewTransform[1, 1]; matrix.A23 = modelToViewTransform[1, 2]; matrix.A24 = modelToViewTransform[1, 3];
			matrix.A31 = modelToViewTransform[2, 0]; matrix.A32 = modelToViewTransform[2, 1]; matrix.A33 = modelToViewTransform[2, 2]; matrix.A34 = modelToViewTransform[2, 3];
			matrix.A41 = modelToViewTransform[3, 0]; matrix.A42 = modelToViewTransform[3, 1]; matrix.A43 = modelToViewTransform[3, 2]; matrix.A44 = modelToViewTransform[3, 3];

			WritePng(image, selritra, target);
		}

		private static void WritePng(BitmapSource image, SELRITRA selritra, Stream target)
		{
			string text;
			using (var writer = new StringWriter())
			{
				XmlSerializerRepository.GetXmlSerializer(typeof(SELRITRA)).Serialize(writer, selritra);
				text = writer.ToString();
			}

			var metadata = new BitmapMetadata("png");
			metadata.SetQuery("/tEXt/{str=Description}", text);

			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image, null, metadata, null));
			encoder.Save(target);
		}
	}
}
