// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.QdbImage.ImageProvider: backs up parts and their measurements
// into a zip archive, and restores such an archive into a database. The archive holds one entry, Database.xml, in the file format of the PiWeb.Api stand-in's
// in-memory store (see its MemoryDatabase), so a backup can be opened again as a database.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.QdbImage
{
	public class ImageProvider
	{
		#region members

		/// <summary>The name of the archive entry that holds the database.</summary>
		public const string DatabaseEntryName = "Database.xml";

		private readonly IInternalDataServiceRestClient _DataService;
		private readonly IInternalRawDataServiceRestClient _RawDataService;
		private readonly INotifier _Notifier;

		#endregion

		#region constructors

		public ImageProvider( IQualityDatabaseFactory qualityDatabaseFactory, DatabaseConnection connection, IInternalDataServiceRestClient dataService, IInternalRawDataServiceRestClient rawDataService, INotifier notifier )
		{
			_DataService = dataService ?? throw new ArgumentNullException( nameof( dataService ) );
			_RawDataService = rawDataService;
			_Notifier = notifier;
		}

		#endregion

		#region methods

		/// <summary>
		/// Writes the parts at <paramref name="partPaths"/> with everything below them, and their measurements, into the
		/// archive <see cref="BackupOptions.FileName"/>. Where <paramref name="measurementUuids"/> is given, only those
		/// measurements are taken. An item that fails goes to <paramref name="errorHandler"/>, which decides whether it is
		/// written as far as it was read, left out, or the backup stops.
		/// </summary>
		public void BackupToZipFile( PathInformation[] partPaths, Guid[] measurementUuids, BackupOptions options, Version version, CancellationTokenWrapper cancellation, Func<Exception, ErrorOption> errorHandler )
		{
			if( options == null )
				throw new ArgumentNullException( nameof( options ) );
			if( string.IsNullOrEmpty( options.FileName ) )
				throw new ArgumentException( "The backup has no file name.", nameof( options ) );

			var token = cancellation?.Token ?? default;
			var configuration = _DataService.GetConfiguration( token ).GetAwaiter().GetResult();
			var root = new XElement( "Database", new XAttribute( "writerVersion", version?.ToString() ?? string.Empty ) );
			root.Add( new XElement( "Configuration", WriteDefinitions( configuration ) ) );
			foreach( var catalog in _DataService.GetAllCatalogs( token ).GetAwaiter().GetResult() )
				root.Add( new XElement( "Catalog", new XAttribute( "uuid", catalog.Uuid ), new XAttribute( "name", catalog.Name ?? string.Empty ),
					new XAttribute( "validAttributes", string.Join( " ", catalog.ValidAttributes ?? new ushort[ 0 ] ) ),
					( catalog.CatalogEntries ?? new CatalogEntry[ 0 ] ).Select( e => new XElement( "Entry", new XAttribute( "key", e.Key ), WriteAttributes( e.Attributes ) ) ) ) );

			var selected = measurementUuids != null ? new HashSet<Guid>( measurementUuids ) : null;
			var elements = new Dictionary<PathInformation, XElement>();
			var topParts = ( partPaths ?? new[] { PathInformation.Root } ).Where( p => p != null ).Distinct().ToArray();
			using( _Notifier?.PushScope( 100 ) )
			{
				for( var i = 0; i < topParts.Length; i++ )
				{
					token.ThrowIfCancellationRequested();
					var basePath = options.ExportRelativePaths ? topParts[ i ].ParentPath ?? PathInformation.Root : PathInformation.Root;
					var parts = _DataService.GetParts( topParts[ i ], null, ushort.MaxValue, null, false, token ).GetAwaiter().GetResult().ToArray();
					foreach( var part in parts )
					{
						token.ThrowIfCancellationRequested();
						Handle( errorHandler, elements, part.Path.RelativeTo( basePath ), () => BackupPart( part, basePath, root, elements, selected, options, token ) );
					}
					_Notifier?.SetProgress( ( i + 1 ) * 100 / topParts.Length );
				}
			}

			if( File.Exists( options.FileName ) )
				File.Delete( options.FileName );
			using( var archive = ZipFile.Open( options.FileName, ZipArchiveMode.Create ) )
			using( var stream = archive.CreateEntry( DatabaseEntryName ).Open() )
				new XDocument( root ).Save( stream );
		}

		private void BackupPart( InspectionPlanPart part, PathInformation basePath, XElement root, Dictionary<PathInformation, XElement> elements, HashSet<Guid> selected, BackupOptions options, System.Threading.CancellationToken token )
		{
			var partElement = GetElement( part.Path.RelativeTo( basePath ), root, elements );
			WriteEntity( partElement, part, options.IncludeInspectionPlanRawData ? RawDataTargetEntity.CreateForPart( part.Uuid ) : null, token );
			foreach( var characteristic in _DataService.GetCharacteristics( part.Path, ushort.MaxValue, null, false, token ).GetAwaiter().GetResult() )
				WriteEntity( GetElement( characteristic.Path.RelativeTo( basePath ), root, elements ), characteristic, options.IncludeInspectionPlanRawData ? RawDataTargetEntity.CreateForCharacteristic( characteristic.Uuid ) : null, token );

			if( !options.IncludeMeasurements && selected == null )
				return;

			var filter = new MeasurementValueFilterAttributes { MeasurementUuids = selected?.ToArray() };
			foreach( var measurement in _DataService.GetMeasurementValues( part.Path, filter, token ).GetAwaiter().GetResult() )
			{
				if( measurement.PartUuid != part.Uuid || !IsInTimeRange( measurement, options ) )
					continue;

				var measurementElement = new XElement( "Measurement", new XAttribute( "uuid", measurement.Uuid ),
					new XAttribute( "created", XmlConvert.ToString( measurement.Created, XmlDateTimeSerializationMode.Utc ) ),
					new XAttribute( "lastModified", XmlConvert.ToString( measurement.LastModified, XmlDateTimeSerializationMode.Utc ) ),
					WriteAttributes( measurement.Attributes ) );
				foreach( var value in measurement.Characteristics ?? new DataCharacteristic[ 0 ] )
				{
					var relative = string.Join( "/", value.Path.RelativeTo( part.Path ).Select( e => e.Value ) );
					var valueElement = new XElement( "Value", new XAttribute( "characteristic", relative ), WriteAttributes( value.Value?.Attributes ) );
					if( options.IncludeMeasurementValueRawData )
						valueElement.Add( ReadRawData( RawDataTargetEntity.CreateForValue( measurement.Uuid, value.Uuid ), token ) );
					measurementElement.Add( valueElement );
				}
				if( options.IncludeMeasurementRawData )
					measurementElement.Add( ReadRawData( RawDataTargetEntity.CreateForMeasurement( measurement.Uuid ), token ) );
				partElement.Add( measurementElement );
			}
		}

		/// <summary>Runs the backup of one item; on a failure the handler decides how to go on.</summary>
		private static void Handle( Func<Exception, ErrorOption> errorHandler, Dictionary<PathInformation, XElement> elements, PathInformation path, Action backup )
		{
			try
			{
				backup();
			}
			catch( OperationCanceledException )
			{
				throw;
			}
			catch( Exception exception )
			{
				switch( errorHandler?.Invoke( exception ) ?? ErrorOption.Abort )
				{
					case ErrorOption.Abort:
						throw;
					case ErrorOption.Skip:
						if( elements.TryGetValue( path, out var element ) && !element.Elements().Any( e => e.Name.LocalName == "Part" ) )
						{
							element.Remove();
							elements.Remove( path );
						}
						break;
				}
			}
		}

		private static bool IsInTimeRange( SimpleMeasurement measurement, BackupOptions options )
		{
			var time = measurement.TimeOrCreationDate;
			return ( !options.MeasurementStartTime.HasValue || time >= options.MeasurementStartTime.Value.ToUniversalTime() )
				&& ( !options.MeasurementEndTime.HasValue || time <= options.MeasurementEndTime.Value.ToUniversalTime() );
		}

		/// <summary>The element of the entity at <paramref name="path"/>; its parents are made as far as they are missing.</summary>
		private static XElement GetElement( PathInformation path, XElement root, Dictionary<PathInformation, XElement> elements )
		{
			if( path.IsRoot )
				return root;
			if( elements.TryGetValue( path, out var element ) )
				return element;

			var parent = GetElement( path.ParentPath, root, elements );
			element = new XElement( path.Type == InspectionPlanEntity.Part ? "Part" : "Characteristic", new XAttribute( "name", path.Name ) );
			// Entities come before the measurements of their part, so the store reads the values' characteristics first.
			var firstMeasurement = parent.Elements( "Measurement" ).FirstOrDefault();
			if( firstMeasurement != null )
				firstMeasurement.AddBeforeSelf( element );
			else
				parent.Add( element );
			elements.Add( path, element );
			return element;
		}

		private void WriteEntity( XElement element, InspectionPlanBase entity, RawDataTargetEntity rawDataTarget, System.Threading.CancellationToken token )
		{
			element.SetAttributeValue( "uuid", entity.Uuid );
			element.SetAttributeValue( "comment", entity.Comment );
			element.SetAttributeValue( "version", entity.Version );
			element.SetAttributeValue( "timestamp", XmlConvert.ToString( entity.Timestamp, XmlDateTimeSerializationMode.Utc ) );
			element.AddFirst( WriteAttributes( entity.Attributes ) );
			if( rawDataTarget != null )
				element.Add( ReadRawData( rawDataTarget, token ) );
		}

		private IEnumerable<XElement> ReadRawData( RawDataTargetEntity target, System.Threading.CancellationToken token )
		{
			if( _RawDataService == null )
				return Enumerable.Empty<XElement>();

			var result = new List<XElement>();
			foreach( var information in _RawDataService.ListRawData( new[] { target }, token ).GetAwaiter().GetResult() )
			{
				var data = _RawDataService.GetRawData( information, token ).GetAwaiter().GetResult();
				result.Add( new XElement( "RawData", new XAttribute( "key", information.Key ), new XAttribute( "fileName", information.FileName ?? "data" ),
					new XAttribute( "mimeType", information.MimeType ?? "application/octet-stream" ),
					new XAttribute( "created", XmlConvert.ToString( information.Created, XmlDateTimeSerializationMode.Utc ) ),
					new XAttribute( "lastModified", XmlConvert.ToString( information.LastModified, XmlDateTimeSerializationMode.Utc ) ),
					Convert.ToBase64String( data ?? new byte[ 0 ] ) ) );
			}
			return result;
		}

		private static IEnumerable<XElement> WriteDefinitions( Configuration configuration )
		{
			foreach( var entity in Enum.GetValues( typeof( Entity ) ).Cast<Entity>().Distinct() )
			{
				foreach( var definition in configuration.GetDefinitions( entity ) ?? new AbstractAttributeDefinition[ 0 ] )
				{
					var element = new XElement( "Attribute", new XAttribute( "entity", entity ), new XAttribute( "key", definition.Key ),
						new XAttribute( "description", definition.Description ?? string.Empty ), new XAttribute( "queryEfficient", definition.QueryEfficient ) );
					if( definition is CatalogAttributeDefinition catalogDefinition )
						element.Add( new XAttribute( "catalog", catalogDefinition.Catalog ) );
					else if( definition is AttributeDefinition attributeDefinition )
						element.Add( new XAttribute( "type", attributeDefinition.Type ), new XAttribute( "length", attributeDefinition.Length ) );
					yield return element;
				}
			}
		}

		private static IEnumerable<XElement> WriteAttributes( IEnumerable<Attribute> attributes )
		{
			return ( attributes ?? Enumerable.Empty<Attribute>() ).Select( a => new XElement( "Attribute", new XAttribute( "key", a.Key.ToString( CultureInfo.InvariantCulture ) ), new XAttribute( "value", a.Value ?? string.Empty ) ) );
		}

		/// <summary>
		/// Writes the parts, characteristics and measurements of the archive <paramref name="fileName"/> (as written by
		/// <see cref="BackupToZipFile"/>) into the database below <paramref name="targetPath"/>; where
		/// <paramref name="partPaths"/> is given, only the parts at those paths (relative to the archive's root) with
		/// everything below them. Stops between items once <paramref name="e"/> is cancelled. An item that fails goes
		/// to <paramref name="errorHandler"/>: Retry tries it again, Abort (or no handler) stops, anything else leaves it
		/// out. At the end the model fetches what was written. (for the Qdb data provider)
		/// </summary>
		public void Restore( AbstractInspectionPlanModel model, string fileName, PathInformation targetPath, PathInformation[] partPaths, CancelEventArgs e, Func<Exception, ErrorOption> errorHandler )
		{
			if( string.IsNullOrEmpty( fileName ) )
				throw new ArgumentNullException( nameof( fileName ) );

			XElement root;
			using( var archive = ZipFile.OpenRead( fileName ) )
			{
				var entry = archive.GetEntry( DatabaseEntryName ) ?? throw new InvalidDataException( $"'{fileName}' holds no {DatabaseEntryName}." );
				using( var stream = entry.Open() )
					root = XDocument.Load( stream ).Root;
			}

			targetPath = targetPath ?? PathInformation.Root;
			var parts = new List<InspectionPlanPart>();
			var characteristics = new List<InspectionPlanCharacteristic>();
			var measurements = new List<DataMeasurement>();
			ReadEntities( root, PathInformation.Root, targetPath, partPaths, false, parts, characteristics, measurements );

			var steps = new List<Action>();
			steps.AddRange( parts.OrderBy( p => p.Path.Count ).Select( p => (Action)( () => _DataService.CreateParts( new[] { p } ).GetAwaiter().GetResult() ) ) );
			steps.AddRange( characteristics.OrderBy( c => c.Path.Count ).Select( c => (Action)( () => _DataService.CreateCharacteristics( new[] { c } ).GetAwaiter().GetResult() ) ) );
			steps.AddRange( measurements.Select( m => (Action)( () => _DataService.CreateMeasurementValues( new[] { m } ).GetAwaiter().GetResult() ) ) );

			using( _Notifier?.PushScope( 100 ) )
			{
				for( var i = 0; i < steps.Count; i++ )
				{
					if( e?.Cancel == true )
						return;
					while( true )
					{
						try
						{
							steps[ i ]();
							break;
						}
						catch( Exception exception )
						{
							var option = errorHandler?.Invoke( exception ) ?? ErrorOption.Abort;
							if( option == ErrorOption.Abort )
								throw;
							if( option != ErrorOption.Retry )
								break;
						}
					}
					_Notifier?.SetProgress( ( i + 1 ) * 100 / steps.Count );
				}
			}

			if( e?.Cancel != true )
				model?.FetchAll( e, true, targetPath );
		}

		/// <summary>Reads the entities below <paramref name="element"/> (at <paramref name="path"/> in the archive); values name their characteristic by its path below the measurement's part.</summary>
		private static void ReadEntities( XElement element, PathInformation path, PathInformation targetPath, PathInformation[] partPaths, bool selected, List<InspectionPlanPart> parts, List<InspectionPlanCharacteristic> characteristics, List<DataMeasurement> measurements )
		{
			foreach( var child in element.Elements() )
			{
				var name = child.Name.LocalName;
				if( name == "Part" || name == "Characteristic" )
				{
					var isPart = name == "Part";
					var childPath = PathInformation.Combine( path, new PathElement( isPart ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, (string)child.Attribute( "name" ) ?? string.Empty ) );
					var childSelected = selected || partPaths == null || partPaths.Contains( childPath );
					if( childSelected )
					{
						InspectionPlanBase entity = isPart ? new InspectionPlanPart() : (InspectionPlanBase)new InspectionPlanCharacteristic();
						entity.Uuid = ReadGuid( child, "uuid" ) ?? Guid.NewGuid();
						entity.Path = PathInformation.Combine( targetPath, childPath );
						entity.Comment = (string)child.Attribute( "comment" );
						entity.Attributes = ReadAttributes( child );
						if( isPart )
							parts.Add( (InspectionPlanPart)entity );
						else
							characteristics.Add( (InspectionPlanCharacteristic)entity );
					}
					ReadEntities( child, childPath, targetPath, partPaths, childSelected, parts, characteristics, measurements );
				}
				else if( name == "Measurement" && selected )
				{
					var part = parts.LastOrDefault( p => p.Path == PathInformation.Combine( targetPath, path ) );
					if( part == null )
						continue;
					measurements.Add( new DataMeasurement
					{
						Uuid = ReadGuid( child, "uuid" ) ?? Guid.NewGuid(),
						PartUuid = part.Uuid,
						Created = ReadTime( child, "created" ),
						LastModified = ReadTime( child, "lastModified" ),
						Attributes = ReadAttributes( child ),
						Characteristics = child.Elements( "Value" ).Select( v => ReadValue( v, part.Path, characteristics ) ).Where( v => v != null ).ToArray()
					} );
				}
			}
		}

		private static DataCharacteristic ReadValue( XElement value, PathInformation partPath, List<InspectionPlanCharacteristic> characteristics )
		{
			var names = ( (string)value.Attribute( "characteristic" ) ?? string.Empty ).Split( new[] { '/' }, StringSplitOptions.RemoveEmptyEntries );
			var path = new PathInformation( partPath.Concat( names.Select( PathElement.Char ) ) );
			var characteristic = characteristics.FirstOrDefault( c => c.Path == path );
			return characteristic == null ? null : new DataCharacteristic { Uuid = characteristic.Uuid, Path = characteristic.Path, Value = new DataValue( ReadAttributes( value ) ) };
		}

		private static Attribute[] ReadAttributes( XElement element )
		{
			return element.Elements( "Attribute" ).Select( a => new Attribute( ushort.Parse( (string)a.Attribute( "key" ), CultureInfo.InvariantCulture ), (string)a.Attribute( "value" ) ) ).ToArray();
		}

		private static Guid? ReadGuid( XElement element, string name ) => Guid.TryParse( (string)element.Attribute( name ), out var uuid ) ? uuid : (Guid?)null;

		private static DateTime ReadTime( XElement element, string name )
		{
			var text = (string)element.Attribute( name );
			return text == null ? DateTime.UtcNow : XmlConvert.ToDateTime( text, XmlDateTimeSerializationMode.Utc );
		}

		#endregion
	}
}
