/*
 * Filters characteristics by Nelson rule violations: it holds a set of rule types and matches a
 * characteristic when at least one rule finds anything in that characteristic's measured values.
 * Setup fills the rule set and chooses the data source, and GetName builds a localized label from
 * the rules. The rules round-trip through one comma-separated "Rules" element, and the base class
 * gets the first chance at every element it reads or writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
	public class NelsonRuleFilterEntry
		: CharacteristicFilterEntry
	{
		/// <summary>
		/// Used on every IsValid call to build the statistics context for the evaluated
		/// characteristic.
		/// </summary>
		private readonly ISettingsService _SettingsService;

		public NelsonRuleFilterEntry( ISettingsService settingsService )
		{
			if( settingsService == null )
				throw new ArgumentNullException( nameof( settingsService ) );
			_SettingsService = settingsService;
		}

		/// <summary>
		/// Being a set, duplicate rules collapse; Setup and Deserialize add to it and never clear
		/// it, so repeated calls accumulate rules.
		/// </summary>
		public ISet<NelsonRuleType> Rules { get; } = new HashSet<NelsonRuleType>();

		public NelsonRuleFilterEntry Setup( IEnumerable<NelsonRuleType> rules, DataSourceType dataSourceType )
		{
			if( rules == null )
				throw new ArgumentNullException( nameof( rules ) );
			foreach( var rule in rules )
				Rules.Add( rule );
			DataSource = dataSourceType;
			return this;
		}

		public override string GetName()
		{
			// An empty set shows the localized "None" text; otherwise rule descriptions are joined
			// with ", ", so two rules give "A, B".
			var ruleNames = Rules.Count == 0
				? ResourceHelper.Get<NelsonRuleFilterEntry>( "None" )
				: String.Join( ", ", Rules.Select( NelsonRule.GetDescription ) );
			return ResourceHelper.Format<NelsonRuleFilterEntry>( "Name", ruleNames );
		}

		public override Boolean IsValid( IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic )
		{
			if( measurementViewCollection == null || characteristic == null )
				return false;

			// Flattens this characteristic's values across all measurements from the selected
			// source, dropping null entries and entries without a value.
			var values = GetMeasurements( measurementViewCollection ).SelectMany( m => m[characteristic.Uuid] ).Where( m => m != null && m.Value.HasValue );
			// The factory receives a list of measurement values and builds statistics from their
			// raw numbers, filtering nulls and missing values again because it may be handed lists
			// other than the one passed in.
			var ctx = new NelsonRuleEvaluationContext<MeasurementValue>( values, list => StatisticsEvaluationContextFactory.CreateContext( _SettingsService, characteristic, list.Where( v => v != null && v.Value.HasValue ).Select( v => v.Value.Value ).ToArray() ) );
			// Any stops at the first rule with a non-empty result; an empty rule set never
			// matches.
			return Rules.Select( rule => NelsonRule.Calculate( rule, ctx ) ).Any( result => result.Count > 0 );
		}

		public override Boolean Equals( Object obj )
		{
			var entry = obj as NelsonRuleFilterEntry;
			// SetEquals ignores order, so the same rules added in a different order still compare
			// equal.
			return entry != null && base.Equals( entry ) && Rules.SetEquals( entry.Rules );
		}

		public override Int32 GetHashCode()
		{
			// Hashcode not computed because a concrete instance should not be stored as a key in a Hashset or Dictionary object.
			return Rules.Count;
		}

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );
			// Rules are written as enum names joined by "," without spaces; an empty set writes an
			// empty string.
			node.WriteStringElement( "Rules", String.Join( ",", Rules.Select( rule => rule.ToString() ) ) );
		}

		public override Boolean Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;

			if( node.Name == "Rules" )
			{
				var rules = node.ReadStringElement();
				// RemoveEmptyEntries makes an empty element add no rules; parsed rules join any
				// already in the set.
				rules.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ).ForEach( rule => Rules.Add( EnumParser<NelsonRuleType>.Parse( rule ) ) );
				return true;
			}
			return false;
		}
	}
}
