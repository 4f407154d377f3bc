using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a filter entry for the filter type <see cref="PlotDataFilterType.Value" />.
	/// </summary>
	public abstract class ValueFilterEntry : FilterChain<MeasurementValue>, IPlotDataFilter, ISerializable
	{
		/// <summary>
		///     Determines whether this instance has aggregated measurements.
		/// </summary>
		public bool HasAggregatedMeasurements { get; private set; }

		/// <summary>
		///     Initializes the specified has aggregated measurements.
		/// </summary>
		/// <param name="hasAggregatedMeasurements">if set to <c>true</c> [has aggregated measurements].</param>
		public void Initialize( bool hasAggregatedMeasurements )
		{
			// Read by derived IsValid methods, which change their checks for aggregated data; it
			// should be set before filtering starts.
			this.HasAggregatedMeasurements = hasAggregatedMeasurements;
		}

		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public abstract string GetName();

		/// <summary>
		///     Gets the type of this filter entry. Is used to group the filter entries in the settings dialog.
		/// </summary>
		/// <returns>The filter entry type.</returns>
		public PlotDataFilterType FilterType => PlotDataFilterType.Value;

		#endregion


		#region ISerializable Members

		/// <summary>
		/// Writes nothing, so derived classes can call the base class first without adding any
		/// elements.
		/// </summary>
		public virtual void Serialize( IWritableNode node )
		{
		}

		public virtual bool Deserialize( IReadableNode node )
		{
			// Returning false hands every node to the derived class's switch.
			return false;
		}

		#endregion
	}
}
