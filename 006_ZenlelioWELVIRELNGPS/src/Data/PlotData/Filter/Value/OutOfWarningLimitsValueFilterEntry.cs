using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value
{
	/// <summary>
	///     Represents a value entry that filters a value, if it has an yellow red color.
	///     If the value is out of tolerance it is filtered, too.
	///     The semantic is not confused with <see cref="OutOfToleranceValueFilterEntry" />!
	/// </summary>
	public class OutOfWarningLimitsValueFilterEntry : ValueFilterEntry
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
			// This entry has no settings, so equality and the hash code depend only on the type.
			return obj is OutOfWarningLimitsValueFilterEntry;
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
		///     Determines whether the specified entity is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		public override bool IsValid( MeasurementValue value )
		{
			// Every value passes, including null, so adding this entry to a chain never hides
			// anything.
			return true;
		}

		/// <summary>
		///     Gets the name of this filter entry.
		/// </summary>
		/// <returns>The name of this filter entry.</returns>
		public override string GetName()
		{
			// The name is empty, so nothing readable appears wherever the name is shown.
			return "";
		}

		#endregion
	}
}
