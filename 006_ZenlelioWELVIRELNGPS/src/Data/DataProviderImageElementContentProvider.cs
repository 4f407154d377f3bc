/*
 * Reads every icon file once, when the outer class is first used, into an in-memory buffer map
 * keyed by file name without extension. It then builds image groups from that map for a set of
 * nested content providers. Each nested provider hands its base class a localized caption from
 * ResourceHelper, a number and an array of images; the per-group AllImages getters look up keys in
 * the map through LoadImage. The combined provider joins the five groups in a fixed order. All
 * lookups go through the map that the static constructor fills, so an icon that was not loaded
 * makes its group's getter throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

// ReSharper disable once CheckNamespace

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public static class DataProviderImageElementContentProvider
	{
		#region Constructors

		/// <summary>
		/// Static field initializers run before this body, so BufferMap already exists when the
		/// loop adds to it; the loop runs once, on first use of the class.
		/// </summary>
		static DataProviderImageElementContentProvider()
		{
			// What the false argument selects is decided inside GetIconFilePaths; each returned
			// path is tried on its own, so one failure does not stop the rest.
			foreach( string iconFilePath in Globals.Globals.GetIconFilePaths( false ) )
			{
				try
				{
					// FileShare.Read lets other readers open the file at the same time; the stream
					// is closed as soon as the buffer has been built from it.
					using( FileStream stream = new FileStream( iconFilePath, FileMode.Open, FileAccess.Read, FileShare.Read ) )
					{
						// Keys drop the extension, so LoadImage appends ".png" again when naming
						// the image. Two paths with the same file name make Add throw an
						// ArgumentException, which the catch below swallows, so the first path
						// read keeps the key.
						BufferMap.Add( Path.GetFileNameWithoutExtension( iconFilePath ), new ChunkedMemoryBuffer( stream ) );
					}
				}
				catch
				{
					// Icons that cannot be read are skipped.
				}
			}
		}

		#endregion Constructors

		#region Private static methods

		/// <summary>
		/// Uses the Dictionary indexer, so a key absent from BufferMap throws KeyNotFoundException
		/// rather than returning null; the name given to Create is the key plus ".png", e.g.
		/// "circle" becomes "circle.png".
		/// </summary>
		private static MemoryEfficientImage LoadImage( string key )
		{
			return MemoryEfficientImage.Create(BufferMap[key], key + ".png");
		}

		#endregion Private static methods

		#region Nested Types
		/// <summary>
		/// Only this provider carries Browsable(true); the five group providers below are all
		/// marked false.
		/// </summary>
		[Browsable(true)]
		public class AllImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			/// <summary>
			/// GetAllImages runs on every construction, so each new instance loads a fresh set of
			/// images for all five groups.
			/// </summary>
			public AllImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "AllImages"), 8, GetAllImages())
			{
			}

			#endregion Constructors

			#region Private static methods

			/// <summary>
			/// Copies the groups back to back in the order Calypso, Features, Coordinates, GDT,
			/// IsoSymbols, and each destination offset is the sum of the lengths before it. With
			/// the current arrays of 36, 13, 7, 19 and 6 images, the offsets are 0, 36, 49, 56 and
			/// 75 and the result holds 81 images. Every AllImages read builds a new array, so
			/// lengths and copied contents come from separate getter calls.
			/// </summary>
			private static MemoryEfficientImage[] GetAllImages()
			{
				// Adding or reordering a group means changing this sum and every later offset
				// together; a copy that runs past the end makes Array.Copy throw an
				// ArgumentException.
				MemoryEfficientImage[] returningArray = new MemoryEfficientImage[Calypso_ImageElementContentProvider.AllImages.Length + Features_ImageElementContentProvider.AllImages.Length +
																				 Coordinates_ImageElementContentProvider.AllImages.Length + GDT_ImageElementContentProvider.AllImages.Length +
																				 IsoSymbols_ImageElementContentProvider.AllImages.Length];
				Array.Copy(Calypso_ImageElementContentProvider.AllImages, 0, returningArray, 0, Calypso_ImageElementContentProvider.AllImages.Length);
				Array.Copy(Features_ImageElementContentProvider.AllImages, 0, returningArray, Calypso_ImageElementContentProvider.AllImages.Length, Features_ImageElementContentProvider.AllImages.Length);
				Array.Copy(Coordinates_ImageElementContentProvider.AllImages, 0, returningArray, Calypso_ImageElementContentProvider.AllImages.Length + Features_ImageElementContentProvider.AllImages.Length,
						   Coordinates_ImageElementContentProvider.AllImages.Length);
				Array.Copy(GDT_ImageElementContentProvider.AllImages, 0, returningArray, Calypso_ImageElementContentProvider.AllImages.Length + Features_ImageElementContentProvider.AllImages.Length + Coordinates_ImageElementContentProvider.AllImages.Length,
						   GDT_ImageElementContentProvider.AllImages.Length);
				Array.Copy(IsoSymbols_ImageElementContentProvider.AllImages, 0, returningArray, Calypso_ImageElementContentProvider.AllImages.Length +
																								Features_ImageElementContentProvider.AllImages.Length + Coordinates_ImageElementContentProvider.AllImages.Length + GDT_ImageElementContentProvider.AllImages.Length,
						   IsoSymbols_ImageElementContentProvider.AllImages.Length);
				return returningArray;
			}

			#endregion Private static methods
		}

		[Browsable(false)]
		public class Calypso_ImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			public Calypso_ImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "Calypso"), 5, AllImages)
			{
			}

			#endregion Constructors

			#region Internal static properties

			/// <summary>
			/// Builds a new array on each read with one LoadImage call per key, so each access
			/// repeats every lookup and throws if any key is missing from BufferMap.
			/// </summary>
			internal static MemoryEfficientImage[] AllImages
			{
				get
				{
					return new[] {LoadImage("Formplot.FormAndPositionAngleBetweenElements"), LoadImage("anglePoint"), LoadImage("Formplot.CharacteristicsAngleRange"), LoadImage("Formplot.CharacteristicsConeAngle"), LoadImage("Formplot.CharacteristicsHalfConeAngle"), LoadImage("Formplot.CharacteristicsAverage"), LoadImage("Formplot.CharacteristicsCircularPitch"), LoadImage("Formplot.CharacteristicsDiameter"), LoadImage("Formplot.CharacteristicsEllipseWidth"), LoadImage("Formplot.CharacteristicsDistance"), LoadImage("Formplot.CharacteristicsCartesianDistance"), LoadImage("Formplot.CharacteristicsPolarDistance2D"), LoadImage("Formplot.CharacteristicsPolarDistance3D"), LoadImage("Formplot.CharacteristicsFeatureAngle"), LoadImage("Formplot.CharacteristicsEndAngle"), LoadImage("Formplot.CharacteristicsForm"), LoadImage("line2d"), LoadImage("line3d"), LoadImage("Formplot.CharacteristicsLinearPitch"), LoadImage("Formplot.CharacteristicsMaximum"), LoadImage("Formplot.CharacteristicsMinimum"), LoadImage("lengthOfAxis"), LoadImage("Formplot.CharacteristicsRadiusMeasurement"), LoadImage("Formplot.CharacteristicsEllipseLength"), LoadImage("Formplot.CharacteristicsResultElement"), LoadImage("Formplot.CharacteristicsSpecialProgram"), LoadImage("stationPoint"), LoadImage("symmetryLine"), LoadImage("symmetryPlane"), LoadImage("symmetryPoint"), LoadImage("Formplot.CharacteristicsDiameterTwoPoint"), LoadImage("Formplot.CharacteristicsWaviness"), LoadImage("Formplot.CharacteristicsXCoordinate"), LoadImage("Formplot.CharacteristicsYCoordinate"), LoadImage("Formplot.CharacteristicsZCoordinate"), LoadImage("Formplot.OtherExportCameraImage")};
				}
			}

			#endregion Internal static properties
		}

		[Browsable(false)]
		public class Coordinates_ImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			public Coordinates_ImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "Coordinates"), 7, AllImages)
			{
			}

			#endregion Constructors

			#region Internal static properties

			internal static MemoryEfficientImage[] AllImages
			{
				get
				{
					return new[]
					       {
						       LoadImage("Formplot.CharacteristicsProjectionAngleOne"), LoadImage("Formplot.CharacteristicsProjectionAngleTwo"), LoadImage("Formplot.CharacteristicsPolarPositionAngle"), LoadImage("Formplot.CharacteristicsPolarPositionHeight"),
						       LoadImage("Formplot.CharacteristicsPolarPositionRadius"), LoadImage("Formplot.CharacteristicsInclinationAngle"), LoadImage("Formplot.CharacteristicsRotationAngle")
					       };
				}
			}

			#endregion Internal static properties
		}

		[Browsable(false)]
		public class Features_ImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			public Features_ImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "Features"), 13, AllImages)
			{
			}

			#endregion Constructors

			#region Internal static properties

			internal static MemoryEfficientImage[] AllImages
			{
				get
				{
					return new[] {LoadImage("circle"), LoadImage("cone"), LoadImage("cylinder"), LoadImage("ellipse"), LoadImage("plane"), LoadImage("point"), LoadImage("rectangle"), LoadImage("slot"), LoadImage("sphere"), LoadImage("torus"), LoadImage("gdtSpacePoint"), LoadImage("spherePoint"), LoadImage("radiusPoint")};
				}
			}

			#endregion Internal static properties
		}

		[Browsable(false)]
		public class GDT_ImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			public GDT_ImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "GDT"), 14, AllImages)
			{
			}

			#endregion Constructors

			#region Internal static properties

			internal static MemoryEfficientImage[] AllImages
			{
				get
				{
					// Parallelism appears twice and Position three times; each occurrence is a
					// separate LoadImage call on the same map entry, giving 19 entries from 16
					// distinct keys.
					return new[] {LoadImage("Formplot.FormAndPositionAngularity"), LoadImage("Formplot.FormAndPositionCoaxiality"), LoadImage("Formplot.FormAndPositionConcentricity"), LoadImage("Formplot.FormAndPositionCylindricity"), LoadImage("Formplot.FormAndPositionFlatness"), LoadImage("Formplot.FormAndPositionFlatnessZone"), LoadImage("Formplot.FormAndPositionParallelism"), LoadImage("Formplot.FormAndPositionParallelism"), LoadImage("Formplot.FormAndPositionPosition"), LoadImage("Formplot.FormAndPositionPosition"), LoadImage("Formplot.FormAndPositionPosition"), LoadImage("Formplot.FormAndPositionSurfaceProfile"), LoadImage("Formplot.FormAndPositionLineProfile"), LoadImage("Formplot.FormAndPositionRoundness"), LoadImage("Formplot.FormAndPositionRoundnessZone"), LoadImage("Formplot.FormAndPositionTotalRunoutAxial"), LoadImage("Formplot.FormAndPositionTotalRunoutRadial"), LoadImage("Formplot.FormAndPositionStraightness"), LoadImage("Formplot.FormAndPositionSymmetry")};
				}
			}

			#endregion Internal static properties
		}

		[Browsable(false)]
		public class IsoSymbols_ImageElementContentProvider : ImageElementContentProvider
		{
			#region Constructors

			public IsoSymbols_ImageElementContentProvider() : base(ResourceHelper.Get(typeof(DataProviderImageElementContentProvider), "IsoSymbols"), 6, AllImages)
			{
			}

			#endregion Constructors

			#region Internal static properties

			internal static MemoryEfficientImage[] AllImages
			{
				get
				{
					// These keys have no Formplot. prefix, so they must match icon file names
					// exactly as written here.
					return new[] {LoadImage("CharacteristicsModifierChebyshev"), LoadImage("CharacteristicsModifierCircumscribedElement"), LoadImage("CharacteristicsModifierEnvelope"), LoadImage("CharacteristicsModifierGauss"), LoadImage("CharacteristicsModifierInscribedFeature"), LoadImage("CharacteristicsModifierTwoPointSize")};
				}
			}

			#endregion Internal static properties
		}

		#endregion Nested Types

		#region Internals

		/// <summary>
		/// Filled only by the static constructor and read only through LoadImage; it uses the
		/// default string comparer, so keys are case-sensitive.
		/// </summary>
		private static readonly Dictionary<string, ChunkedMemoryBuffer> BufferMap = new Dictionary<string, ChunkedMemoryBuffer>();

		#endregion Internals
	}
}
