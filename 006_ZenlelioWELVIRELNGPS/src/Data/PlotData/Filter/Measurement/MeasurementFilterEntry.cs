using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement
{
	/// <summary>
	///     Represents a filter entry for the filter type <see cref="PlotDataFilterType.Measurement" />.
	/// </summary>
	public abstract class MeasurementFilterEntry : FilterChain<GroupedMeasurement>, IPlotDataFilter, ISerializable
	{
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
		public PlotDataFilterType FilterType => PlotDataFilterType.Measurement;

		#endregion


		#region ISerializable Members

		/// <summary>
		/// Writes nothing, so derived classes may call the base class first without adding any
		/// elements.
		/// </summary>
		public virtual void Serialize( IWritableNode node )
		{
		}

		public virtual bool Deserialize( IReadableNode node )
		{
			// Returning false leaves every node to the derived class.
			return false;
		}

		#endregion
	}
}
