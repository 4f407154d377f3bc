// Stand-in for the measurement database server: the in-memory store that the data-service and raw-data
// clients of this stand-in library answer from. It is loaded once per file from a small XML file; the
// database URL of a connection (or the URI handed to a client) names that file. Writes change the memory only.
//
// File format (all elements and attributes but the names optional; uuids missing in the file are derived from the paths):
// <Database version="6.2.0.0" edition="Enterprise" securityEnabled="false" features="A,B">
//   <Configuration>
//     <Attribute entity="Part|Characteristic|Measurement|Value|Catalog" key="1001" type="AlphaNumeric|Integer|Float|DateTime" length="30" description="..." />
//     <Attribute entity="Measurement" key="8" catalog="{catalog uuid}" description="..." />
//   </Configuration>
//   <Catalog uuid="..." name="..." validAttributes="4092 4093">
//     <Entry key="1"><Attribute key="4092" value="..." /></Entry>
//   </Catalog>
//   <Part name="..." uuid="..." comment="..." version="0" timestamp="2024-01-01T00:00:00Z">
//     <Attribute key="1001" value="..." />
//     <Characteristic name="..." uuid="..."> <Attribute .../> <Characteristic .../> </Characteristic>
//     <Part name="..."> ... </Part>
//     <Measurement uuid="..." created="..." lastModified="..." aggregated="false">
//       <Attribute key="4" value="2024-01-02T10:00:00Z" />
//       <Value characteristic="Name/SubName"> <Attribute key="1" value="0.012" /> <RawData .../> </Value>
//     </Measurement>
//     <RawData key="1" fileName="a.txt" mimeType="text/plain" file="relative/path/to/a.txt" />   (or the content as base64 text)
//   </Part>
// </Database>
// Values name their characteristic by its path below the measurement's part (names joined by '/').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.Api
{
	internal sealed class MemoryDatabase
	{
		#region members

		private static readonly Dictionary<string, MemoryDatabase> Databases = new Dictionary<string, MemoryDatabase>( StringComparer.OrdinalIgnoreCase );

		internal readonly object Lock = new object();

		internal readonly List<InspectionPlanBase> Entities = new List<InspectionPlanBase>();
		internal readonly List<DataMeasurement> Measurements = new List<DataMeasurement>();
		internal readonly List<RawData> RawData = new List<RawData>();
		internal readonly List<Catalog> Catalogs = new List<Catalog>();

		/// <summary>The measurements that aggregate others (marked aggregated="true" in the file).</summary>
		internal readonly HashSet<Guid> AggregatedMeasurements = new HashSet<Guid>();

		#endregion

		#region constructors

		private MemoryDatabase()
		{ }

		#endregion

		#region properties

		internal Configuration Configuration { get; private set; } = new Configuration();

		internal ServiceInformation ServiceInformation { get; private set; } = new ServiceInformation();

		#endregion

		#region methods

		/// <summary>The store of the file that <paramref name="uri"/> names, loaded on first use.</summary>
		internal static MemoryDatabase Open( Uri uri )
		{
			if( uri == null )
				throw new ArgumentNullException( nameof( uri ) );
			var path = Path.GetFullPath( uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString );
			lock( Databases )
			{
				if( !Databases.TryGetValue( path, out var database ) )
				{
					if( !File.Exists( path ) )
						throw new IOException( $"The database '{uri}' cannot be reached: the file '{path}' does not exist." );
					database = Load( XDocument.Load( path ), Path.GetDirectoryName( path ) );
					Databases.Add( path, database );
				}
				return database;
			}
		}

		internal static MemoryDatabase Load( XDocument document, string baseDirectory )
		{
			var root = document.Root ?? throw new FormatException( "The database file is empty." );
			var database = new MemoryDatabase();
			database.ServiceInformation = new ServiceInformation
			{
				Version = (string)root.Attribute( "version" ) ?? "6.2.0.0",
				WsdlVersion = (string)root.Attribute( "wsdlVersion" ) ?? "1.0",
				Edition = (string)root.Attribute( "edition" ) ?? Edition.Enterprise,
				SecurityEnabled = (bool?)root.Attribute( "securityEnabled" ) ?? false,
				FeatureList = ( (string)root.Attribute( "features" ) ?? string.Empty ).Split( new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries )
			};

			var definitions = root.Elements( "Configuration" ).Elements( "Attribute" ).Select( e => (Entity: ParseEnum<Entity>( e, "entity" ), Definition: ReadDefinition( e )) ).ToArray();
			database.Configuration = new Configuration
			{
				PartAttributes = definitions.Where( d => d.Entity == Entity.Part ).Select( d => d.Definition ).ToArray(),
				CharacteristicAttributes = definitions.Where( d => d.Entity == Entity.Characteristic ).Select( d => d.Definition ).ToArray(),
				MeasurementAttributes = definitions.Where( d => d.Entity == Entity.Measurement ).Select( d => d.Definition ).ToArray(),
				ValueAttributes = definitions.Where( d => d.Entity == Entity.Value ).Select( d => d.Definition ).ToArray(),
				CatalogAttributes = definitions.Where( d => d.Entity == Entity.Catalog ).Select( d => d.Definition ).OfType<AttributeDefinition>().ToArray()
			};

			foreach( var catalogElement in root.Elements( "Catalog" ) )
			{
				var name = (string)catalogElement.Attribute( "name" );
				database.Catalogs.Add( new Catalog
				{
					Uuid = (Guid?)catalogElement.Attribute( "uuid" ) ?? NameUuid( "catalog:" + name ),
					Name = name,
					ValidAttributes = ( (string)catalogElement.Attribute( "validAttributes" ) ?? string.Empty ).Split( new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries ).Select( s => ushort.Parse( s, CultureInfo.InvariantCulture ) ).ToArray(),
					CatalogEntries = catalogElement.Elements( "Entry" ).Select( e => new CatalogEntry { Key = (short)(int)e.Attribute( "key" ), Attributes = ReadAttributes( e ) } ).ToArray()
				} );
			}

			foreach( var partElement in root.Elements( "Part" ) )
				database.LoadEntity( partElement, PathInformation.Root, null, baseDirectory );
			foreach( var characteristicElement in root.Elements( "Characteristic" ) )
				database.LoadEntity( characteristicElement, PathInformation.Root, null, baseDirectory );

			return database;
		}

		private void LoadEntity( XElement element, PathInformation parentPath, InspectionPlanPart part, string baseDirectory )
		{
			var isPart = element.Name.LocalName == "Part";
			var name = (string)element.Attribute( "name" ) ?? throw new FormatException( $"A {element.Name.LocalName} without a name." );
			var path = PathInformation.Combine( parentPath, new PathElement( isPart ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, name ) );
			InspectionPlanBase entity = isPart ? new InspectionPlanPart() : (InspectionPlanBase)new InspectionPlanCharacteristic();
			entity.Path = path;
			entity.Uuid = (Guid?)element.Attribute( "uuid" ) ?? NameUuid( path.ToStringWithEscaping() + ( isPart ? "/" : string.Empty ) );
			entity.Comment = (string)element.Attribute( "comment" );
			entity.Version = (uint?)element.Attribute( "version" ) ?? 0;
			entity.Timestamp = ReadDate( element, "timestamp" ) ?? DateTime.MinValue;
			entity.Attributes = ReadAttributes( element );
			if( entity is InspectionPlanPart newPart )
			{
				newPart.CharChangeDate = ReadDate( element, "charChangeDate" ) ?? entity.Timestamp;
				part = newPart;
			}
			Entities.Add( entity );
			LoadRawData( element, isPart ? RawDataTargetEntity.CreateForPart( entity.Uuid ) : RawDataTargetEntity.CreateForCharacteristic( entity.Uuid ), baseDirectory );

			foreach( var child in element.Elements().Where( e => e.Name.LocalName == "Part" || e.Name.LocalName == "Characteristic" ) )
				LoadEntity( child, path, part, baseDirectory );
			foreach( var measurementElement in element.Elements( "Measurement" ) )
				LoadMeasurement( measurementElement, part ?? throw new FormatException( "A measurement outside of a part." ), baseDirectory );
		}

		private void LoadMeasurement( XElement element, InspectionPlanPart part, string baseDirectory )
		{
			var index = Measurements.Count( m => m.PartUuid == part.Uuid );
			var measurement = new DataMeasurement
			{
				Uuid = (Guid?)element.Attribute( "uuid" ) ?? NameUuid( "measurement:" + part.Uuid + ":" + index ),
				PartUuid = part.Uuid,
				Attributes = ReadAttributes( element )
			};
			var time = measurement.GetAttributeValue( SimpleMeasurement.TimeKey );
			measurement.Created = ReadDate( element, "created" ) ?? ( time != null ? ParseDate( time ) : DateTime.MinValue );
			measurement.LastModified = ReadDate( element, "lastModified" ) ?? measurement.Created;

			var values = new List<DataCharacteristic>();
			foreach( var valueElement in element.Elements( "Value" ) )
			{
				var relative = (string)valueElement.Attribute( "characteristic" ) ?? throw new FormatException( "A value without a characteristic." );
				var path = relative.Split( '/' ).Aggregate( part.Path, ( p, n ) => PathInformation.Combine( p, PathElement.Char( n ) ) );
				var characteristic = Entities.FirstOrDefault( e => e.Path == path ) ?? throw new FormatException( $"The value's characteristic '{path}' does not exist." );
				values.Add( new DataCharacteristic { Uuid = characteristic.Uuid, Path = characteristic.Path, Version = characteristic.Version, Timestamp = characteristic.Timestamp, Value = new DataValue( ReadAttributes( valueElement ) ) } );
				LoadRawData( valueElement, RawDataTargetEntity.CreateForValue( measurement.Uuid, characteristic.Uuid ), baseDirectory );
			}
			measurement.Characteristics = values.ToArray();
			Measurements.Add( measurement );
			if( (bool?)element.Attribute( "aggregated" ) ?? false )
				AggregatedMeasurements.Add( measurement.Uuid );
			LoadRawData( element, RawDataTargetEntity.CreateForMeasurement( measurement.Uuid ), baseDirectory );
		}

		private void LoadRawData( XElement element, RawDataTargetEntity target, string baseDirectory )
		{
			var key = 0;
			foreach( var rawDataElement in element.Elements( "RawData" ) )
			{
				var file = (string)rawDataElement.Attribute( "file" );
				var data = file != null ? File.ReadAllBytes( Path.Combine( baseDirectory ?? string.Empty, file ) ) : Convert.FromBase64String( rawDataElement.Value.Trim() );
				var created = ReadDate( rawDataElement, "created" ) ?? DateTime.MinValue;
				AddRawData( new RawDataInformation
				{
					Target = target,
					Key = (int?)rawDataElement.Attribute( "key" ) ?? ++key,
					FileName = (string)rawDataElement.Attribute( "fileName" ) ?? Path.GetFileName( file ) ?? "data",
					MimeType = (string)rawDataElement.Attribute( "mimeType" ) ?? "application/octet-stream",
					Created = created,
					LastModified = ReadDate( rawDataElement, "lastModified" ) ?? created
				}, data );
			}
		}

		/// <summary>Adds or replaces raw data; fills in its size and checksum.</summary>
		internal void AddRawData( RawDataInformation information, byte[] data )
		{
			information.Size = data.Length;
			using( var md5 = MD5.Create() )
				information.MD5 = new Guid( md5.ComputeHash( data ) );
			RawData.RemoveAll( r => Equals( r.Target, information.Target ) && r.Key == information.Key );
			RawData.Add( new RawData( information, data ) );
		}

		private static AbstractAttributeDefinition ReadDefinition( XElement element )
		{
			var key = (ushort)(int)element.Attribute( "key" );
			var description = (string)element.Attribute( "description" ) ?? key.ToString( CultureInfo.InvariantCulture );
			var queryEfficient = (bool?)element.Attribute( "queryEfficient" ) ?? false;
			var catalog = (Guid?)element.Attribute( "catalog" );
			if( catalog.HasValue )
				return new CatalogAttributeDefinition( key, description, catalog.Value, queryEfficient );
			return new AttributeDefinition( key, description, element.Attribute( "type" ) == null ? AttributeType.AlphaNumeric : ParseEnum<AttributeType>( element, "type" ), (ushort)( (int?)element.Attribute( "length" ) ?? 0 ), queryEfficient );
		}

		private static Attribute[] ReadAttributes( XElement element ) => element.Elements( "Attribute" ).Select( a => new Attribute( (ushort)(int)a.Attribute( "key" ), (string)a.Attribute( "value" ) ?? a.Value ) ).ToArray();

		private static T ParseEnum<T>( XElement element, string name ) where T : struct => (T)Enum.Parse( typeof( T ), (string)element.Attribute( name ) ?? throw new FormatException( $"'{element.Name}' lacks '{name}'." ), true );

		private static DateTime? ReadDate( XElement element, string name )
		{
			var value = (string)element.Attribute( name );
			return value == null ? (DateTime?)null : ParseDate( value );
		}

		internal static DateTime ParseDate( string value ) => DateTime.Parse( value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal );

		/// <summary>A uuid derived from a name, the same on every load.</summary>
		private static Guid NameUuid( string name )
		{
			using( var md5 = MD5.Create() )
				return new Guid( md5.ComputeHash( Encoding.UTF8.GetBytes( name ) ) );
		}

		#endregion
	}
}
