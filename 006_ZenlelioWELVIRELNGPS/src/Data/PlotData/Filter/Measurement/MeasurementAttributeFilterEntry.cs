using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement
{
	/// <summary>
	/// Filters grouped measurements by an attribute condition. The chain is built in
	/// BeginFilterOperation, so IsValid only works between begin and end.
	/// </summary>
	public class MeasurementAttributeFilterEntry : MeasurementFilterEntry
	{
		/// <summary>
		///     Service to access inspection plan entities.
		/// </summary>
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

		/// <summary>
		///     Filter chain made from <see cref="Condition" />.
		/// </summary>
		private FilterChain<GroupedMeasurement> _Filter;


		/// <summary>
		///     Initializes a new instance of the <see cref="MeasurementAttributeFilterEntry" /> class.
		/// </summary>
		/// <param name="inspectionPlanLookupService">Service to access inspection plan entities.</param>
		public MeasurementAttributeFilterEntry( IInspectionPlanLookupService inspectionPlanLookupService )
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
		/// <returns>The configured <see cref="MeasurementAttributeFilterEntry" /> as <see cref="IPlotDataFilter" />.</returns>
		public MeasurementAttributeFilterEntry Setup( AttributeConditionDescription condition )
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
			// Without a loaded configuration the name falls back to an empty string.
			if( this._InspectionPlanLookupService.Configuration == null )
				return "";

			return this.Condition.ConvertToString(
				this._InspectionPlanLookupService.Configuration,
				this._InspectionPlanLookupService.Catalogs );
		}

		public override void BeginFilterOperation()
		{
			// Rebuilt on every begin so that the current Condition is used.
			this._Filter = new AndFilterChain<GroupedMeasurement>(
				FilterChainHelper.BuildAttributeConditionFilterChain<GroupedMeasurement>( this.Condition ) );
		}

		/// <summary>
		///     Ends the filter operation.
		/// </summary>
		public override void EndFilterOperation()
		{
			this._Filter = null;
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="entity">The measured entity.</param>
		public override bool IsValid( GroupedMeasurement entity )
		{
			// Unlike the value filter there is no null guard here, so a null entity is passed
			// straight to the chain.
			return this._Filter.IsValid( entity );
		}

		#endregion


		#region System.Object overrides    

		public override bool Equals( object obj )
		{
			MeasurementAttributeFilterEntry entry = obj as MeasurementAttributeFilterEntry;

			// Conditions are compared with the == operator of the condition type.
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
					return false;
			}

			return true;
		}

		#endregion
	}
}
