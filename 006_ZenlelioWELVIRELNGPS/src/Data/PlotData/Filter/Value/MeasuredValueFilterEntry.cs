using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a value filter entry that filters measured values and skips/hides all virtual/empty values.
	/// </summary>
	public class MeasuredValueFilterEntry : ValueFilterEntry
	{
		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			// The display name comes from localized resources, so it is the same for every
			// instance.
			return ResourceHelper.Get<MeasuredValueFilterEntry>( "Name" );
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			var isValid = false;
			// With aggregated measurements a value counts when it aggregates at least one
			// measurement; otherwise it needs a measured number. Null values never pass.
			if( value != null )
				isValid = this.HasAggregatedMeasurements ? value.GetAggregatedValueCount() > 0 : value.Value != null;

			return isValid;
		}

		#endregion


		#region System.Object overrides    

		/// <summary>
		///     Determines whether the specified <see cref="System.Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">
		///     The <see cref="System.Object" /> to compare with this instance.
		/// </param>
		/// <returns>
		///     <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals( object obj )
		{
			// The entry has no settings, so any two instances are equal; the hash code below is
			// therefore built from the type alone.
			return obj is MeasuredValueFilterEntry;
		}

		/// <summary>
		///     Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			return this.GetType()
					   .ToString()
					   .GetHashCode();
		}

		#endregion System.Object overrides
	}
}
