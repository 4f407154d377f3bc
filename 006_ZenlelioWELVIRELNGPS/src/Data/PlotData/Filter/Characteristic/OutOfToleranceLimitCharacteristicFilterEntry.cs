/*
 * Characteristic filter entries used to select characteristics for plots. The main entry matches a
 * characteristic when any of its values reaches a configured tolerance limit: for aggregated
 * measurements or text characteristics it maps status colors back to limits and compares their
 * Order, and otherwise it tests numeric values against the characteristic's own limit. A
 * PageStatusFlag element read by Deserialize is only turned into a limit when ConvertTo62 is
 * called afterwards with a limits configuration. The other four entries match every characteristic
 * and have an empty name; the two multi entries compare, hash and read only
 * IsMeasurementValueFilter.
 */
using System;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
	public class OutOfToleranceLimitCharacteristicFilterEntry : CharacteristicFilterEntry
	{
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly ISettingsService _SettingsService;
		/// <summary>
		/// Set only by Deserialize; ConvertTo62 turns it into Limit and then clears it.
		/// </summary>
		private PageStatusFlag? _PageStatusFlag;

		public OutOfToleranceLimitCharacteristicFilterEntry( IInspectionPlanLookupService inspectionPlanLookupService, ISettingsService settingsService )
		{
			if( inspectionPlanLookupService == null )
				throw new ArgumentNullException( nameof( inspectionPlanLookupService ) );
			if( settingsService == null )
				throw new ArgumentNullException( nameof( settingsService ) );
			_InspectionPlanLookupService = inspectionPlanLookupService;
			_SettingsService = settingsService;
			// Green is the limit until Setup or Deserialize changes it.
			Limit = WellKnownToleranceLimits.Green;
		}

		public WellKnownToleranceLimits Limit { get; private set; }

		public OutOfToleranceLimitCharacteristicFilterEntry Setup( WellKnownToleranceLimits limit, DataSourceType dataSourceType = DataSourceType.AllFetchedMeasurements )
		{
			Limit = limit;
			DataSource = dataSourceType;
			return this;
		}

		public override String GetName()
		{
			return ResourceHelper.Format<OutOfToleranceLimitCharacteristicFilterEntry>( "Name", GetLimitDescription() );
		}

		private String GetLimitDescription()
		{
			// The name comes from the current settings, so the label follows the configured name
			// of the limit.
			return _SettingsService.ToleranceLimitsConfiguration[Limit].Name;
		}

		public void ConvertTo62( ToleranceLimitsConfiguration toleranceLimitsConfiguration )
		{
			// Without a flag read by Deserialize nothing happens; because the flag is cleared
			// below, a second call does nothing either.
			if( _PageStatusFlag == null )
				return;
			// Warning selects the yellow range limit; any other flag value keeps the red range
			// limit.
			Limit = toleranceLimitsConfiguration.RedRangeLimit;
			if( _PageStatusFlag == PageStatusFlag.Warning )
				Limit = toleranceLimitsConfiguration.YellowRangeLimit;
			_PageStatusFlag = null;
		}

		public override Boolean IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			if( measurementViewCollection == null || characteristic == null )
				return false;

			var limitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;

			// These values are judged by status colors rather than by comparing numbers against
			// limits.
			if( measurementViewCollection.HasAggregatedMeasurements || characteristic.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.TextChar )
			{
				var values = GetMeasurements( measurementViewCollection ).SelectMany( m => m[characteristic.Uuid] ).Select( v =>
				{
					// Aggregated measurements carry their own status color; otherwise the color is
					// computed from the characteristic, the catalogs, the limits configuration and
					// the value.
					return measurementViewCollection.HasAggregatedMeasurements
						? v.GetAggregatedStatusColor()
						: PageStatusHelper.GetStatusColor( v.Characteristic, _InspectionPlanLookupService.Catalogs, limitsConfiguration, v.Value );
				} );

				var limitDefinition = limitsConfiguration[Limit];
				// Colors that map to no limit are skipped; a value matches when its limit's Order
				// is at least the configured limit's Order, so with a configured Order of 2 a
				// status at Order 3 matches and one at Order 1 does not.
				return values
					.Select( status => status.PageStatusToToleranceLimit( limitsConfiguration ) )
					.Where( limit => limit != null )
					.Any( limit => limitDefinition.Order <= limitsConfiguration[limit.Value].Order );
			}
			// Numeric path: values that are null or have no value are skipped, and each remaining
			// value is tested against the characteristic's own limit for the selected Limit.
			return GetMeasurements( measurementViewCollection ).SelectMany( m => m[characteristic.Uuid] ).Where( v => v != null && v.Value.HasValue ).Any( v => LimitAlgorithms.ValueIsOutOfLimit( v.Value.Value, v.Characteristic.GetLimit( Limit, limitsConfiguration ) ) );
		}

		public override Boolean Equals( Object obj )
		{
			if( base.Equals( obj ) )
			{
				// The base must already consider the entries equal; Limit is then the only extra
				// field that is compared.
				var filterEntry = obj as OutOfToleranceLimitCharacteristicFilterEntry;
				if( filterEntry != null )
					return Limit == filterEntry.Limit;
			}
			return false;
		}

		public override Int32 GetHashCode()
		{
			// Combines the base hash with Limit, the same fields that Equals checks, so equal
			// entries get equal hashes.
			return base.GetHashCode() ^ Limit.GetHashCode();
		}

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );
			// Only Limit is written; a PageStatusFlag is read but never written back.
			node.WriteEnumElement( "Limit", Limit );
		}

		public override Boolean Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;
			switch( node.Name )
			{
				case "PageStatusFlag":
					// Kept pending, because mapping it to a limit needs a limits configuration
					// that only ConvertTo62 receives.
					_PageStatusFlag = node.ReadEnumElement<PageStatusFlag>();
					return true;
				case "Limit":
					Limit = node.ReadEnumElement<WellKnownToleranceLimits>();
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Matches every characteristic and has an empty name.
	/// </summary>
	public class OutOfToleranceCharacteristicFilterEntry : CharacteristicFilterEntry
	{
		public override Boolean IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			return true;
		}

		public override String GetName()
		{
			return "";
		}
	}

	public class OutOfWarningLimitsCharacteristicFilterEntry : CharacteristicFilterEntry
	{
		public override Boolean IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			return true;
		}

		public override String GetName()
		{
			return "";
		}
	}

	public class OutOfToleranceMultiCharacteristicFilterEntry : CharacteristicFilterEntry
	{
		/// <summary>
		/// The only state that Equals and GetHashCode look at.
		/// </summary>
		public Boolean IsMeasurementValueFilter { get; set; }

		public override Boolean Equals( Object obj )
		{
			var value = false;
			// Null and other types give false; base state is not compared, so any two entries with
			// the same flag are equal.
			if( obj != null && obj is OutOfToleranceMultiCharacteristicFilterEntry )
				value = ( (OutOfToleranceMultiCharacteristicFilterEntry)obj ).IsMeasurementValueFilter == IsMeasurementValueFilter;
			return value;
		}

		public override Int32 GetHashCode()
		{
			return IsMeasurementValueFilter.GetHashCode();
		}

		public override void Serialize( IWritableNode node )
		{
		}

		public override Boolean Deserialize( IReadableNode node )
		{
			// Base elements are handled first, and only then is the boolean flag read.
			if( base.Deserialize( node ) )
				return true;
			if( node.Name == "IsMeasurementValueFilter" )
			{
				IsMeasurementValueFilter = node.ReadBooleanElement();
				return true;
			}
			return false;
		}

		public override Boolean IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			return true;
		}

		public override String GetName()
		{
			return "";
		}
	}

	public class OutOfWarningLimitsMultiCharacteristicFilterEntry : CharacteristicFilterEntry
	{
		public Boolean IsMeasurementValueFilter { get; set; }

		public override Boolean Equals( Object obj )
		{
			Boolean value = false;
			// The is test is false for null, so null compares unequal.
			if( obj is OutOfWarningLimitsMultiCharacteristicFilterEntry )
				value = ( (OutOfWarningLimitsMultiCharacteristicFilterEntry)obj ).IsMeasurementValueFilter == IsMeasurementValueFilter;
			return value;
		}

		public override Int32 GetHashCode()
		{
			return IsMeasurementValueFilter.GetHashCode();
		}

		public override void Serialize( IWritableNode node )
		{
		}

		public override Boolean Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;
			if( node.Name == "IsMeasurementValueFilter" )
			{
				IsMeasurementValueFilter = node.ReadBooleanElement();
				return true;
			}
			return false;
		}

		public override bool IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			return true;
		}

		public override String GetName()
		{
			return "";
		}
	}
}
