using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    /// <summary>
    /// A MeasurementFilterReferenceDate describes a reference date (DateTime) which can be used to to build filters for characteristic calculations.
    /// </summary>
    public struct MeasurementFilterReferenceDate
    {
        /// <summary>
        /// Prepares a new MeasurementFilterReferenceDate instance.
        /// </summary>
        /// <param name="description">A description which will be used to show this reference date in UIs.</param>
        /// <param name="date">The actual reference date.</param>
        public MeasurementFilterReferenceDate(string description, DateTime date)
        {
            Description = description;
            ReferenceDate = date;
        }

        /// <summary>
        /// The reference date used for filtering. All date comparisons "before" and "since" will be done using this date.
        /// </summary>
        public DateTime ReferenceDate { get; }

        /// <summary>
        /// The description which will be displayed to the user.
        /// </summary>
        public string Description { get; }

        //override object.GetHashCode
        public override int GetHashCode()
        {
            // A null description hashes as 1 so that the XOR still mixes in the date.
            return (Description?.GetHashCode() ?? 1) ^ ReferenceDate.GetHashCode();
        }

        //override object.Equals
        public override bool Equals(object obj)
        {
            if (!(obj is MeasurementFilterReferenceDate))
            {
                return false;
            }

            // Equal only when both description text and date match exactly; the same date with
            // another description is a different reference date.
            return (((MeasurementFilterReferenceDate)obj).Description == Description) && (((MeasurementFilterReferenceDate)obj).ReferenceDate == ReferenceDate);
        }

        public static bool operator ==(MeasurementFilterReferenceDate d1, MeasurementFilterReferenceDate d2)
        {
            return d1.Equals(d2);
        }

        public static bool operator !=(MeasurementFilterReferenceDate d1, MeasurementFilterReferenceDate d2)
        {
            return !d1.Equals(d2);
        }
    }
}
