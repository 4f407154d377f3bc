
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;


namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a value entry that filters if the value is out of tolerance.
	///     Currently it is unused because the value has two limits. That one that flags its color and its own.
	///     The semantic is not confused with <see cref="OutOfWarningLimitsValueFilterEntry" />!
	/// </summary>
	public class OutOfToleranceValueFilterEntry : ValueFilterEntry
	{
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
			// This entry has no settings, so every instance is equal to every other instance of
			// the same type.
			return obj is OutOfToleranceValueFilterEntry;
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


		#region IPlotDataFilter Members

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			// With no display name, and with IsValid always returning true, this entry never
			// removes a value.
			return "";
		}

		/// <summary>
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			// Every value passes, including null.
			return true;
		}

		#endregion
	}
}
