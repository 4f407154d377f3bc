using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a value filter entry that filters values by their catalog item (e.g. OK, NOK)
	///     by setting a visibility switch for every item.
	/// </summary>
	public class MeasurementValueCatalogueFilterEntry : ValueFilterEntry
	{
		/// <summary>
		///     Service to access inspection plan entities.
		/// </summary>
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;


		/// <summary>
		///     Initializes a new instance of the <see cref="MeasurementValueCatalogueFilterEntry" /> class.
		/// </summary>
		/// <param name="inspectionPlanLookupService">Service to access inspection plan entities.</param>
		public MeasurementValueCatalogueFilterEntry( IInspectionPlanLookupService inspectionPlanLookupService )
		{
			this._InspectionPlanLookupService = inspectionPlanLookupService
				?? throw new ArgumentNullException( nameof( inspectionPlanLookupService ) );
			// Starts empty, which makes IsValid reject every value until entries are set up or
			// loaded.
			this.HiddenEntries = new List<ushort>();
		}


		/// <summary>
		///     Gets the measurement value catalogue uuid.
		/// </summary>
		public Guid? MeasurementValueCatalogueUuid { get; private set; }

		/// <summary>
		///     Gets the hidden entries.
		/// </summary>
		public List<ushort> HiddenEntries { get; private set; }


		/// <summary>
		///     Setups the specified measurement value catalogue uuid.
		/// </summary>
		/// <param name="measurementValueCatalogueUuid">The measurement value catalogue uuid.</param>
		/// <param name="hiddenEntries">The hidden entries.</param>
		/// <returns>The configured <see cref="MeasurementValueCatalogueFilterEntry" /> as <see cref="IPlotDataFilter" />.</returns>
		public MeasurementValueCatalogueFilterEntry Setup(
			Guid? measurementValueCatalogueUuid,
			List<ushort> hiddenEntries )
		{
			this.MeasurementValueCatalogueUuid = measurementValueCatalogueUuid;
			// A null list is replaced by an empty one, so HiddenEntries is never null.
			this.HiddenEntries = hiddenEntries ?? new List<ushort>();
			return this;
		}

		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			return ResourceHelper.Get( typeof( MeasurementValueCatalogueFilterEntry ), "Name" );
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			var isValid = false;

			// With no hidden entries the result stays false, so every value is rejected instead of
			// shown.
			if( this.HiddenEntries.Count > 0 && value != null )
			{
				// For attribute characteristics the measured number itself is taken as the catalog
				// key, for example 2.0 becomes key 2.
				if( value.Characteristic.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Attribute )
				{
					isValid = !this.HiddenEntries.Contains( Convert.ToUInt16( value.Value.Value ) );
				}
				else
				{
					// Needs MeasurementValueCatalogueUuid to have a value. Variable values are
					// matched against the class limit interval of each catalog entry.
					Catalog catalog = this._InspectionPlanLookupService.Catalogs[this.MeasurementValueCatalogueUuid.Value];
					if( catalog != null )
					{
						foreach( CatalogEntry entry in catalog.CatalogEntries )
						{
							Zenlelio.WELVIREL.Globals.Interval interval = entry.GetClassLimit();
							if( interval != null && interval.Contains( value.Value.Value ) )
							{
								// The first entry whose interval contains the value decides the
								// result. A value that falls into no interval stays rejected.
								isValid = !this.HiddenEntries.Contains( (ushort) entry.Key );
								break;
							}
						}
					}
				}
			}

			return isValid;
		}

		#endregion


		#region System.Object overrides    

		public override bool Equals( object obj )
		{
			MeasurementValueCatalogueFilterEntry entry = obj as MeasurementValueCatalogueFilterEntry;

			// Hidden entries are compared in order, so the same keys in a different order make the
			// entries unequal.
			return entry != null
				&& this.MeasurementValueCatalogueUuid == entry.MeasurementValueCatalogueUuid
				&& this.HiddenEntries.SequenceEqual( entry.HiddenEntries );
		}

		public override int GetHashCode()
		{
			// Only the count of hidden entries goes into the hash, which stays consistent with the
			// order-sensitive equality above.
			return this.MeasurementValueCatalogueUuid.GetHashCode()
				^ this.HiddenEntries.Count;
		}

		#endregion System.Object overrides


		#region ISerializable Members

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			if( this.MeasurementValueCatalogueUuid.HasValue )
				node.WriteGuidElement( "MeasurementValueCatalogueUuid", this.MeasurementValueCatalogueUuid.Value );

			// The HiddenEntries node is always written, even when it is empty, so that loading
			// clears any previous list.
			node.PushNode( "HiddenEntries" );
			foreach( ushort hiddenEntry in this.HiddenEntries )
				node.WriteIntegerElement( "CatalogueEntry", hiddenEntry );
			node.PopNode();
		}

		public override bool Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;


			switch( node.Name )
			{
				case "MeasurementValueCatalogueUuid":
					this.MeasurementValueCatalogueUuid = node.ReadGuidElement();
					break;

				case "HiddenEntries":
					this.HiddenEntries.Clear();
					this.HiddenEntries.AddRange(
						node.ReadIntegerElementList()
							.Select( i => ( ushort ) i ) );
					break;

				default:
					return false;
			}

			return true;
		}

		#endregion
	}
}
