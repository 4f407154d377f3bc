using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	/// Filters measured values by an attribute condition. The condition is compiled into a filter
	/// chain only between BeginFilterOperation and EndFilterOperation, so IsValid must not be
	/// called outside that window.
	/// </summary>
	public class MeasuredValueAttributeFilterEntry : ValueFilterEntry
	{
		/// <summary>
		///     Service to access inspection plan entities.
		/// </summary>
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

		/// <summary>
		///     Filter chain made from <see cref="Condition" />.
		/// </summary>
		private FilterChain<MeasurementValue> _Filter;


		/// <summary>
		///     Initializes a new instance of the MeasuredValueAttributeFilterEntry class.
		/// </summary>
		/// <param name="inspectionPlanLookupService">Service to access inspection plan entities.</param>
		public MeasuredValueAttributeFilterEntry( IInspectionPlanLookupService inspectionPlanLookupService )
		{
			this._InspectionPlanLookupService = inspectionPlanLookupService
				?? throw new ArgumentNullException( nameof( inspectionPlanLookupService ) );
		}


		/// <summary>
		///     Gets the condition.
		/// </summary>
		public AttributeConditionDescription Condition { get; private set; }


		/// <summary>
		///     Setups the specified condition.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <returns>The configured <see cref="MeasuredValueAttributeFilterEntry" /> as <see cref="IPlotDataFilter" />.</returns>
		public MeasuredValueAttributeFilterEntry Setup( AttributeConditionDescription condition )
		{
			this.Condition = condition;
			return this;
		}

		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			// Without a loaded configuration the condition cannot be rendered, so the name falls
			// back to an empty string.
			if( this._InspectionPlanLookupService.Configuration == null )
				return "";

			return this.Condition.ConvertToString(
				this._InspectionPlanLookupService.Configuration,
				this._InspectionPlanLookupService.Catalogs );
		}

		public override void BeginFilterOperation()
		{
			// Rebuilt on every begin so that a condition changed through Setup or Deserialize
			// takes effect in the next filter run.
			this._Filter = new AndFilterChain<MeasurementValue>(
				FilterChainHelper.BuildAttributeConditionFilterChain<MeasurementValue>( this.Condition ) );
		}

		/// <summary>
		///     Ends the filter operation.
		/// </summary>
		public override void EndFilterOperation()
		{
			// Dropping the chain means IsValid throws if it is called after the operation has
			// ended.
			this._Filter = null;
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			// Values without a measured number never pass, whatever the condition says.
			if( value != null && value.Value != null )
				return this._Filter.IsValid( value );

			return false;
		}

		#endregion


		#region System.Object overrides    

		public override bool Equals( object obj )
		{
			MeasuredValueAttributeFilterEntry entry = obj as MeasuredValueAttributeFilterEntry;

			// Conditions are compared with ==, so two entries are equal only when that operator
			// treats their conditions as equal.
			return entry != null
				&& this.Condition == entry.Condition;
		}

		public override int GetHashCode()
		{
			return this.Condition?.GetHashCode() ?? 0;
		}

		#endregion System.Object overrides


		#region ISerializable Members

		public override void Serialize( IWritableNode node )
		{
			// Base settings are written first and read first, matching the order in Deserialize.
			base.Serialize( node );

			if( this.Condition != null )
			{
				node.PushNode( "Condition" );
				this.Condition.Serialize( node );
				node.PopNode();
			}
		}

		public override bool Deserialize( IReadableNode node )
		{
			// A node the base class consumed is not examined again here.
			if( base.Deserialize( node ) )
				return true;


			switch( node.Name )
			{
				case "Condition":
					this.Condition = AttributeConditionDescription.Deserialize( node );
					// Conditions stored by older file versions are upgraded right after reading,
					// using the version of the node.
					ConditionDescription.ConvertTo56( this.Condition, node.Version );
					break;

				default:
					// Returning false tells the caller this entry did not recognise the node.
					return false;
			}

			return true;
		}

		#endregion
	}
}
