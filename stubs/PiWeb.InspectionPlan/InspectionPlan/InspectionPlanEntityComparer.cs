// Stand-in for the outside inspection plan library: the sort orders of the entities of an inspection plan.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public enum CompareMode
	{
		/// <summary>Parts before characteristics, each in the natural order of their names.</summary>
		WithoutSubIdInGroupedNaturalOrder,
		/// <summary>The natural order of the names.</summary>
		WithoutSubIdInNaturalOrder,
		/// <summary>The natural order of the names.</summary>
		Alphabetical,
		/// <summary>The natural order of the characteristic numbers (attribute 2001), then of the names.</summary>
		Attribute,
		/// <summary>Like <see cref="Attribute"/>, by the configured characteristic number.</summary>
		ByConfiguredCharacteristic,
		/// <summary>Like <see cref="Attribute"/>.</summary>
		Id
	}

	/// <summary>Compares entities for a sort that can look at all of them first.</summary>
	public interface IComparerBase : IComparer<IInspectionPlanEntity>
	{
		HierarchicalCompareMode HierarchicalComparingMode { get; set; }

		void BeginSortOperation( IEnumerable<IInspectionPlanEntity> itemsToSort );

		void EndSortOperation();
	}

	public enum HierarchicalCompareMode
	{
		NoHierarchicalCompareMode
	}

	public class InspectionPlanEntityComparer : IComparer<IInspectionPlanEntity>, IComparer<PathInformation>, ISerializable
	{
		#region members

		/// <summary>The characteristic number.</summary>
		private const ushort NumberKey = 2001;

		private static readonly Dictionary<CompareMode, InspectionPlanEntityComparer> Comparers = Enum.GetValues( typeof( CompareMode ) ).Cast<CompareMode>().ToDictionary( m => m, m => new InspectionPlanEntityComparer( m ) );

		#endregion

		#region constructors

		public InspectionPlanEntityComparer()
		{ }

		private InspectionPlanEntityComparer( CompareMode mode )
		{
			Mode = mode;
		}

		#endregion

		#region properties

		public static InspectionPlanEntityComparer Default => Comparers[ CompareMode.WithoutSubIdInGroupedNaturalOrder ];

		public CompareMode Mode { get; private set; }

		#endregion

		#region methods

		/// <summary>The shared comparer for <paramref name="mode"/>, so comparers of one mode are the same instance.</summary>
		public static InspectionPlanEntityComparer Create( CompareMode mode ) => Comparers[ mode ];

		public string GetName( string characteristicName = null )
		{
			return Mode == CompareMode.ByConfiguredCharacteristic && !string.IsNullOrEmpty( characteristicName ) ? characteristicName : Mode.ToString();
		}

		public int Compare( IInspectionPlanEntity x, IInspectionPlanEntity y )
		{
			if( ReferenceEquals( x, y ) )
				return 0;
			if( x == null )
				return -1;
			if( y == null )
				return 1;

			switch( Mode )
			{
				case CompareMode.Attribute:
				case CompareMode.ByConfiguredCharacteristic:
				case CompareMode.Id:
					var result = StringLogicalComparer.Default.Compare( x.GetString( NumberKey ), y.GetString( NumberKey ) );
					return result != 0 ? result : CompareNames( x.Name, y.Name );
				case CompareMode.WithoutSubIdInGroupedNaturalOrder:
					return x.Type != y.Type ? ( x.Type == InspectionPlanEntity.Part ? -1 : 1 ) : CompareNames( x.Name, y.Name );
				default:
					return CompareNames( x.Name, y.Name );
			}
		}

		public int Compare( PathInformation x, PathInformation y )
		{
			if( x == y )
				return 0;
			if( x == null )
				return -1;
			if( y == null )
				return 1;
			if( Mode == CompareMode.WithoutSubIdInGroupedNaturalOrder && x.Type != y.Type )
				return x.Type == InspectionPlanEntity.Part ? -1 : 1;
			return CompareNames( x.Name, y.Name );
		}

		private static int CompareNames( string x, string y ) => StringLogicalComparer.Default.Compare( x ?? string.Empty, y ?? string.Empty );

		public void Serialize( IWritableNode node )
		{
			node.WriteEnumElement( nameof( Mode ), Mode );
		}

		public bool Deserialize( IReadableNode node )
		{
			if( node.Name != nameof( Mode ) )
				return false;
			Mode = node.ReadEnumElement<CompareMode>();
			return true;
		}

		public override bool Equals( object obj ) => obj is InspectionPlanEntityComparer other && other.Mode == Mode;

		public override int GetHashCode() => (int)Mode;

		#endregion
	}
}
