// Stand-in for the outside inspection plan library: an inspection plan entity held in memory, with its attributes and, where known, its earlier versions.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class SimpleInspectionPlanEntity : IInspectionPlanEntity
	{
		#region members

		private readonly Dictionary<ushort, object> _Attributes = new Dictionary<ushort, object>();
		private IInspectionPlanEntity[] _History = new IInspectionPlanEntity[ 0 ];

		#endregion

		#region constructors

		public SimpleInspectionPlanEntity( Guid uuid, uint version, DateTime timestamp, string comment, PathInformation path, InspectionPlanEntity type, IEnumerable<KeyValuePair<ushort, object>> attributes = null, IInspectionPlanEntity parent = null )
		{
			Uuid = uuid;
			Version = version;
			Timestamp = timestamp;
			Comment = comment ?? string.Empty;
			Path = path ?? PathInformation.Root;
			Type = type;
			Parent = parent;
			if( attributes != null )
			{
				foreach( var attribute in attributes )
					this[ attribute.Key ] = attribute.Value;
			}
		}

		public SimpleInspectionPlanEntity( PathInformation path, InspectionPlanEntity type )
			: this( Guid.Empty, 0, DateTime.MinValue, null, path, type )
		{ }

		/// <summary>Copies <paramref name="entity"/>, its attributes and its history.</summary>
		public SimpleInspectionPlanEntity( IInspectionPlanEntity entity )
			: this( entity, entity?.Parent )
		{ }

		public SimpleInspectionPlanEntity( IInspectionPlanEntity entity, IInspectionPlanEntity parent )
			: this( entity, entity?.Path, entity?.Uuid ?? Guid.Empty, parent )
		{ }

		/// <summary>Copies <paramref name="entity"/> under another path and uuid.</summary>
		public SimpleInspectionPlanEntity( IInspectionPlanEntity entity, PathInformation path, Guid uuid )
			: this( entity, path, uuid, entity?.Parent )
		{ }

		private SimpleInspectionPlanEntity( IInspectionPlanEntity entity, PathInformation path, Guid uuid, IInspectionPlanEntity parent )
			: this( uuid, entity?.Version ?? 0, entity?.Timestamp ?? DateTime.MinValue, entity?.Comment, path, entity?.Type ?? path?.Type ?? InspectionPlanEntity.Part,
				entity?.GetAllAttributes().Select( a => new KeyValuePair<ushort, object>( a.Key, a.Value ) ), parent )
		{
			if( entity is SimpleInspectionPlanEntity simple )
				_History = simple._History;
		}

		#endregion

		#region properties

		public Guid Uuid { get; }

		public PathInformation Path { get; }

		public string Name => Path.Name;

		public InspectionPlanEntity Type { get; }

		public uint Version { get; }

		public DateTime Timestamp { get; }

		public string Comment { get; }

		public IInspectionPlanEntity Parent { get; }

		public IEnumerable<AttributeValue> Attributes => GetAllAttributes();

		public object this[ ushort key ]
		{
			get => GetValue( key );
			set
			{
				if( value == null )
					_Attributes.Remove( key );
				else
					_Attributes[ key ] = value;
			}
		}

		public object this[ ushort key, DateTime time ] => ( this[ time ] ?? this ).GetValue( key );

		public IInspectionPlanEntity this[ DateTime time ]
		{
			get
			{
				if( _History.Length == 0 )
					return null;
				if( time >= Timestamp )
					return this;

				// the history is sorted by time: the last version that was written before the given time is valid then
				return _History.LastOrDefault( h => h.Timestamp <= time ) ?? _History[ 0 ];
			}
		}

		#endregion

		#region methods

		/// <summary>Sets the earlier versions of this entity; the history answers <see cref="this[DateTime]"/>.</summary>
		public void SetHistory( IEnumerable<IInspectionPlanEntity> history )
		{
			_History = history?.Where( h => h != null ).OrderBy( h => h.Timestamp ).ToArray() ?? new IInspectionPlanEntity[ 0 ];
		}

		public IEnumerable<AttributeValue> GetAllAttributes() => _Attributes.OrderBy( a => a.Key ).Select( a => new AttributeValue( a.Key, a.Value ) ).ToArray();

		public object GetValue( ushort key ) => _Attributes.TryGetValue( key, out var value ) ? value : null;

		public AttributeValue? GetAttribute( ushort key )
		{
			var value = GetValue( key );
			return value == null ? (AttributeValue?)null : new AttributeValue( key, value );
		}

		public int? GetInteger( ushort key ) => AttributeConverter.ToInteger( GetValue( key ) );

		public double? GetDouble( ushort key ) => AttributeConverter.ToDouble( GetValue( key ) );

		public string GetString( ushort key ) => AttributeConverter.ConvertValueToString( GetValue( key ) ) ?? string.Empty;

		public DateTime? GetDate( ushort key ) => AttributeConverter.ToDateTime( GetValue( key ) );

		public override string ToString() => Path.ToString();

		#endregion

		#region serialization

		public void Serialize( IWritableNode node )
		{
			node.WriteGuidElement( "Uuid", Uuid );
			node.WriteIntegerElement( "Version", (int)Version );
			node.WriteDateTimeElement( "Timestamp", Timestamp );
			node.WriteStringElement( "Comment", Comment );
			node.WriteEnumElement( "Type", Type );
			node.PushNode( "Path" );
			foreach( var element in Path )
			{
				node.PushNode( "Element" );
				node.WriteEnumAttribute( "Type", element.Type );
				node.WriteStringAttribute( "Value", element.Value );
				node.PopNode();
			}
			node.PopNode();
			node.PushNode( "Attributes" );
			foreach( var attribute in _Attributes.OrderBy( a => a.Key ) )
			{
				node.PushNode( "Attribute" );
				node.WriteIntegerAttribute( "Key", attribute.Key );
				node.WriteStringAttribute( "Type", AttributeConverter.GetValueTypeName( attribute.Value ) );
				node.WriteStringAttribute( "Value", AttributeConverter.ConvertValueToString( attribute.Value ) );
				node.PopNode();
			}
			node.PopNode();
		}

		public static SimpleInspectionPlanEntity Deserialize( IReadableNode rootNode )
		{
			var uuid = Guid.Empty;
			var version = 0u;
			var timestamp = DateTime.MinValue;
			var comment = string.Empty;
			var type = InspectionPlanEntity.Part;
			var path = PathInformation.Root;
			var attributes = new List<KeyValuePair<ushort, object>>();

			foreach( var node in rootNode.ReadNodes() )
			{
				switch( node.Name )
				{
					case "Uuid":
						uuid = node.ReadGuidElement();
						break;
					case "Version":
						version = (uint)node.ReadIntegerElement();
						break;
					case "Timestamp":
						timestamp = node.ReadDateTimeElement();
						break;
					case "Comment":
						comment = node.ReadStringElement();
						break;
					case "Type":
						type = node.ReadEnumElement<InspectionPlanEntity>();
						break;
					case "Path":
						path = new PathInformation( node.ReadNodes().Select( e => new PathElement( e.ReadEnumAttribute<InspectionPlanEntity>( "Type" ), e.ReadStringAttribute( "Value" ) ) ) );
						break;
					case "Attributes":
						foreach( var attributeNode in node.ReadNodes() )
						{
							var key = (ushort)attributeNode.ReadIntegerAttribute( "Key" );
							var value = AttributeConverter.ParseValue( attributeNode.ReadStringAttribute( "Type" ), attributeNode.ReadStringAttribute( "Value" ) );
							attributes.Add( new KeyValuePair<ushort, object>( key, value ) );
						}
						break;
				}
			}

			return new SimpleInspectionPlanEntity( uuid, version, timestamp, comment, path, type, attributes );
		}

		#endregion
	}
}
