using System;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a value entry that filters a value whether it is out of a specific limit, passed as enum value
	///     <see cref="Common.WellKnownToleranceLimits" />.
	/// </summary>
	public class OutOfToleranceLimitValueFilterEntry : ValueFilterEntry
	{
		/// <summary>
		///     Service to access inspection plan entities.
		/// </summary>
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

		/// <summary>
		///     Service to access settings.
		/// </summary>
		private readonly ISettingsService _SettingsService;

		/// <summary>
		///     Page status flag, that is used to detect and convert the tolerance limit version.
		/// </summary>
		private PageStatusFlag? _PageStatusFlag;


		/// <summary>
		///     Initializes a new instance of the <see cref="OutOfToleranceLimitValueFilterEntry" /> class.
		/// </summary>
		/// <param name="inspectionPlanLookupService">Service to access inspection plan entities.</param>
		/// <param name="settingsService">Service to access settings.</param>
		public OutOfToleranceLimitValueFilterEntry(
			IInspectionPlanLookupService inspectionPlanLookupService,
			ISettingsService settingsService )
		{
			// Only the settings service is checked for null; a null lookup service fails only
			// later, when attribute values are checked.
			this._InspectionPlanLookupService = inspectionPlanLookupService;
			this._SettingsService = settingsService
				?? throw new ArgumentNullException( nameof( settingsService ) );
			// Starts at None until Setup or Deserialize supplies a limit.
			this.Limit = WellKnownToleranceLimits.None;
		}


		/// <summary>
		///     Gets the tolerance limit enum value.
		/// </summary>
		public WellKnownToleranceLimits Limit { get; private set; }


		/// <summary>
		///     Setups the specified out of tolerance limit.
		/// </summary>
		/// <param name="limit">The enum value of the out of tolerance limit.</param>
		/// <returns>The configured <see cref="OutOfToleranceLimitValueFilterEntry" /> as <see cref="IPlotDataFilter" />.</returns>
		public OutOfToleranceLimitValueFilterEntry Setup( WellKnownToleranceLimits limit )
		{
			this.Limit = limit;
			return this;
		}

		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			// Reuses the resource of the characteristic filter, with the limit name inserted into
			// the text.
			return ResourceHelper.Format<OutOfToleranceLimitCharacteristicFilterEntry>( "Name", new object[] { this.GetLimitDescription() } );
		}

		/// <summary>
		///     Gets the limit description.
		/// </summary>
		/// <returns>The limit description.</returns>
		public string GetLimitDescription()
		{
			return this._SettingsService.ToleranceLimitsConfiguration[this.Limit].Name;
		}

		/// <summary>
		///     Converts the filter from older db format to a newer format.
		/// </summary>
		/// <param name="toleranceLimitsConfiguration">The tolerance limits configuration.</param>
		public void ConvertTo62( ToleranceLimitsConfiguration toleranceLimitsConfiguration )
		{
			// Only runs for entries loaded from the older format that still carry a
			// PageStatusFlag. Entries already converted or created new are left alone.
			if( this._PageStatusFlag == null )
				return;

			// Warning maps to the yellow range limit; any other flag maps to the red range limit.
			this.Limit = toleranceLimitsConfiguration.RedRangeLimit;
			if( this._PageStatusFlag == PageStatusFlag.Warning )
				this.Limit = toleranceLimitsConfiguration.YellowRangeLimit;

			// The flag is cleared so the conversion happens only once.
			this._PageStatusFlag = null;
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			// Aggregated measurements are never filtered by tolerance.
			if( this.HasAggregatedMeasurements )
			{
				return true;
			}

			ToleranceLimitsConfiguration toleranceLimits = this._SettingsService.ToleranceLimitsConfiguration;
			Boolean isOutOfLimit = false;
			if( value != null && value.Characteristic.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Attribute )
			{
				// Attribute values are rated by their page status color converted back into a
				// tolerance limit, not by a numeric range.
				var valuePageStatus = PageStatusHelper.GetStatusColor(
					value.Characteristic,
					this._InspectionPlanLookupService.Catalogs,
					toleranceLimits,
					value.Value,
					null ).PageStatusToToleranceLimit( toleranceLimits );

				ToleranceLimits filterLimit = toleranceLimits[this.Limit];
				// A value passes when its status is ranked at or above the filter limit. For
				// example, with filter order 1 a value whose status has order 2 passes. A value
				// with no status never passes.
				return valuePageStatus != null && filterLimit.Order <= toleranceLimits[(WellKnownToleranceLimits)valuePageStatus].Order;
			}
			else if( value?.Value != null )
			{
				// Variable values pass only when they lie outside the characteristic's limit for
				// the selected tolerance level.
				isOutOfLimit = LimitAlgorithms.ValueIsOutOfLimit( value.Value.Value, value.Characteristic.GetLimit( this.Limit, toleranceLimits ) );
			}

			return isOutOfLimit;
		}

		#endregion


		#region System.Object overrides    

		public override bool Equals( object obj )
		{
			OutOfToleranceLimitValueFilterEntry entry = obj as OutOfToleranceLimitValueFilterEntry;

			return entry != null
				&& this.Limit == entry.Limit;
		}

		public override int GetHashCode()
		{
			return this.Limit.GetHashCode();
		}

		#endregion System.Object overrides


		#region ISerializable Members

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			// Only Limit is written. A loaded PageStatusFlag lives only in memory until
			// ConvertTo62 runs.
			node.WriteEnumElement( "Limit", this.Limit );
		}

		public override bool Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;


			switch( node.Name )
			{
				case "Limit":
					this.Limit = node.ReadEnumElement<WellKnownToleranceLimits>();
					break;

				case "PageStatusFlag":
					// Kept from the older format and resolved into Limit later by ConvertTo62.
					this._PageStatusFlag = node.ReadEnumElement<PageStatusFlag>();
					break;

				default:
					return false;
			}

			return true;
		}

		#endregion
	}
}
