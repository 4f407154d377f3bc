/*
 * Turns raw data attachments into formplot items for the generic raw data asset provider it
 * derives from. CreateAssetsFromRawData picks one of two paths: legacy formplot XML, plain or
 * inside a zip, is parsed by its root element into one or several characteristics, and each is
 * converted to the file format; any other data is read by Formplot.ReadFrom, limited to the
 * accepted plot types. Both paths end in ToFormplotItem, which wraps each known concrete plot type
 * in a typed FormplotItem. UpdateCachedRawData reuses cached items and rebuilds them from cloned
 * data only when their UUIDs no longer match the raw data target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Compression;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Formplot = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Formplot;
using Converter = Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat.Converter;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;
	using MultiCharacteristic = Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.MultiCharacteristic;
	public class FormplotProvider : RawDataAssetProvider<FormplotItem>
	{
		/// <summary>
		/// Every FormplotTypes value except Defect; passed to Formplot.ReadFrom so that the
		/// non-legacy path reads only these types.
		/// </summary>
		private static readonly FormplotTypes[] AcceptedTypes =
			Enum.GetValues(typeof(FormplotTypes))
				.OfType<FormplotTypes>()
				.Except(new[] { FormplotTypes.Defect })
				.ToArray();

		/// <summary>
		/// Each provider instance gets its own new asset table and cache, so cached items are not
		/// shared between instances.
		/// </summary>
		public FormplotProvider( IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataService rawDataService )
			: base( inspectionPlanLookupService, dataBindingService, measurementService, rawDataService, new RawDataAssetTable<FormplotItem>(), new RawDataAssetCache<FormplotItem>() ) { }

		/// <summary>
		/// A name ending in .pltx is never legacy, whatever its mime type; otherwise the legacy
		/// mime type, or a file name of formplotdata.xml or formplotdata.zip in any letter case,
		/// qualifies.
		/// </summary>
		private static bool ContainsLegacyFormplotData( RawData data )
		{
			return !data.FileName.EndsWith( ".pltx" )
				   && ( data.MimeType == "application/x-zenlelio-piweb-formplot" || data.FileName.Equals( "formplotdata.xml", StringComparison.OrdinalIgnoreCase ) || data.FileName.Equals( "formplotdata.zip", StringComparison.OrdinalIgnoreCase ) );
		}

		/// <summary>
		/// Returns null only for non-legacy data; legacy data gives a list, which is empty when the
		/// XML root is neither Characteristic nor MultiCharacteristic.
		/// </summary>
		private static IEnumerable<FormplotItem> DeserializeLegacyFormplotData( RawData data, Guid? inspectionUuid, Guid? measurementUuid, DateTime? measurementTime )
		{
			if( data == null )
				throw new ArgumentNullException( nameof( data ) );

			if( !ContainsLegacyFormplotData( data ) )
				return null;

			byte[] buffer = data.Data;

			var plots = new List<FormplotItem>();

			// Older formplotdata.zip files only consist of the Formplotdata.xml. 
			if( Path.GetExtension( data.FileName )?.IndexOf( ".zip", StringComparison.OrdinalIgnoreCase ) >= 0 )
			{
				try
				{
					// With leaveOpen set to false, disposing the archive also disposes the
					// MemoryStream it wraps.
					using( var zipFile = new System.IO.Compression.ZipArchive( new MemoryStream( data.Data ), System.IO.Compression.ZipArchiveMode.Read, false, Encoding.UTF8 ) )
					{
						// The entry name comes from the archive name, so formplotdata.zip is
						// searched for formplotdata.xml.
						string formplotFileName = Path.GetFileNameWithoutExtension( data.FileName ) + ".xml";
						System.IO.Compression.ZipArchiveEntry formplotZipEntry = zipFile.GetEntry( formplotFileName );

						// When no such entry exists, buffer keeps the raw bytes of the archive and
						// those bytes are what get parsed below.
						if( formplotZipEntry != null )
							buffer = formplotZipEntry.ToArray();
					}
				}
				catch( Exception )
				{
					// zipped xml is just an optimization - if somethings goes wrong just use the formplotdata.xml
				}
			}

			// Stays null when the root element name is not recognized, which makes the later
			// switch match nothing.
			CharacteristicBase legacyFormplot = null;
			using( var legacyFormplotStream = new MemoryStream( buffer ) )
			{
				string rootElementName;

				// This reader only peeks at the root element name, so it gets its own stream. That
				// leaves legacyFormplotStream at position zero for GetObject. XmlResolver is null so no
				// external resources are fetched while reading.
				using( var reader = new XmlTextReader( new MemoryStream( buffer ) ) { XmlResolver = null } )
				{
					reader.MoveToContent();
					rootElementName = reader.LocalName;
				}

				// Only these two root element names are handled; any other name deserializes
				// nothing.
				switch( rootElementName )
				{
					case "Characteristic":
						legacyFormplot = legacyFormplotStream.GetObject<Characteristic>();
						break;

					case "MultiCharacteristic":
						legacyFormplot = legacyFormplotStream.GetObject<MultiCharacteristic>();
						break;
				}
			}

			// A null value matches neither case, so the empty list is returned.
			switch( legacyFormplot )
			{
				case Characteristic characteristic:
					plots.Add( ConvertToFormplotItem( characteristic, inspectionUuid, measurementUuid, measurementTime ) );
					break;

				case MultiCharacteristic multiCharacteristic:
					// Each characteristic becomes its own item, and all of them carry the same
					// inspection UUID, measurement UUID and time.
					foreach( Characteristic characteristic in multiCharacteristic.Characteristics )
						plots.Add( ConvertToFormplotItem( characteristic, inspectionUuid, measurementUuid, measurementTime ) );
					break;
			}

			return plots;
		}

		/// <summary>
		/// An ErrorScaling property whose value parses as a double, using the current culture,
		/// overwrites DefaultErrorScaling on the characteristic passed in, before it is converted
		/// to the file format.
		/// </summary>
		private static FormplotItem ConvertToFormplotItem( Characteristic characteristic, Guid? inspectionUuid, Guid? measurementUuid, DateTime? measurementTime )
		{
			// Manually copy property from report
			var errorScalingProperty = characteristic.Properties[ "ErrorScaling" ];
			if( errorScalingProperty != null && double.TryParse( errorScalingProperty.Value, out double errorScaling ) )
				characteristic.DefaultErrorScaling = errorScaling;

			return ToFormplotItem( Converter.InternalToFile( characteristic ), inspectionUuid, measurementUuid, measurementTime );
		}

		/// <summary>
		/// The projection is lazy, so CopyFormplotItem runs again each time the result is
		/// enumerated.
		/// </summary>
		protected override IEnumerable<FormplotItem> UpdateCachedRawData( RawDataInformation information, GroupedMeasurement measurement, IEnumerable<FormplotItem> formplots )
		{
			return formplots.Select( (formplot) => CopyFormplotItem( formplot, information, measurement ) );
		}

		/// <summary>
		/// Returns the cached item itself when both UUIDs equal those of the target. Otherwise the
		/// plot data is cloned and a new item is built with the target's inspection UUID but with
		/// the UUID and time of the measurement, which are null when measurement is null.
		/// </summary>
		private static FormplotItem CopyFormplotItem( FormplotItem item, RawDataInformation information, GroupedMeasurement measurement )
		{
			(Guid? inspectionUuid, Guid? measurementUuid) uuids = RawDataAssetProviderHelper.GetUuids( information.Target );
			if( item.MeasurementUuid == uuids.measurementUuid && item.InspectionUuid == uuids.inspectionUuid )
				return item;

			return ToFormplotItem( item.Data.Clone(), uuids.inspectionUuid, measurement?.UUID, measurement?.Time );
		}

		/// <summary>
		/// Returns null when non-legacy data does not read as one of the plot types that
		/// ToFormplotItem maps.
		/// </summary>
		protected override IReadOnlyCollection<FormplotItem> CreateAssetsFromRawData( RawData data, GroupedMeasurement measurement )
		{
			(Guid? inspectionUuid, Guid? measurementUuid) uuids = RawDataAssetProviderHelper.GetUuids( data.Target );

			// The same legacy test has just passed, so the deserializer returns a list here and
			// never its null result.
			if( ContainsLegacyFormplotData( data ) )
				return DeserializeLegacyFormplotData( data, uuids.inspectionUuid, uuids.measurementUuid, measurement?.Time ).AllowNull().ToArray();

			// AcceptedTypes keeps Defect plots from being read on this path.
			FormplotItem item = ToFormplotItem( Formplot.ReadFrom( new MemoryStream( data.Data ), AcceptedTypes ), uuids.inspectionUuid, uuids.measurementUuid, measurement?.Time );
			if( item != null )
				return new[] { item };

			return null;
		}

		/// <summary>
		/// Each supported plot class is paired with its point and geometry types; FourierPlot, for
		/// example, uses FourierPoint with EmptyGeometry.
		/// </summary>
		private static FormplotItem ToFormplotItem( Formplot plot, Guid? inspectionUuid = null, Guid? measurementUuid = null, DateTime? measurementTime = null )
		{
			switch( plot )
			{
				case BorePatternPlot borePatternPlot:
					return new FormplotItem<BorePatternPlot, CurvePoint, CurveGeometry>( borePatternPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case CircleInProfilePlot circleInProfilePlot:
					return new FormplotItem<CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry>( circleInProfilePlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case CurveProfilePlot curveProfilePlot:
					return new FormplotItem<CurveProfilePlot, CurvePoint, CurveGeometry>( curveProfilePlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case CylindricityPlot cylindricityPlot:
					return new FormplotItem<CylindricityPlot, CylinderPoint, CylinderGeometry>( cylindricityPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case EmptyPlot emptyPlot:
					return new FormplotItem<EmptyPlot, EmptyPoint, EmptyGeometry>( emptyPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case FilletPlot filletPlot:
					return new FormplotItem<FilletPlot, FilletPoint, FilletGeometry>( filletPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case FlatnessPlot flatnessPlot:
					return new FormplotItem<FlatnessPlot, PlanePoint, PlaneGeometry>( flatnessPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case FlushGapPlot flushGapPlot:
					return new FormplotItem<FlushGapPlot, FlushGapPoint, FlushGapGeometry>( flushGapPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case FourierPlot fourierPlot:
					return new FormplotItem<FourierPlot, FourierPoint, EmptyGeometry>( fourierPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case PitchPlot pitchPlot:
					return new FormplotItem<PitchPlot, PitchPoint, PitchGeometry>( pitchPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case RoundnessPlot roundnessPlot:
					return new FormplotItem<RoundnessPlot, CirclePoint, CircleGeometry>( roundnessPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				case StraightnessPlot straightnessPlot:
					return new FormplotItem<StraightnessPlot, LinePoint, LineGeometry>( straightnessPlot, inspectionUuid: inspectionUuid, measurementUuid: measurementUuid, measurementTime: measurementTime );

				// Any other plot type, and a null plot, produce no item.
				default:
					return null;
			}
		}
	}
}
