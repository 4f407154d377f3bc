using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	/// <summary>
	/// Compares two <see cref="Measurement"/> by there characteristic values of the specified characteristic and there partUuids.
	/// </summary>
	public class PrimaryMeasurementKeyMeasurementEqualityComparer : IEqualityComparer<Measurement>
	{
		private readonly ushort? _PrimaryMeasurementKey;

		/// <summary>
		/// Create a new instance of the <see cref="PrimaryMeasurementKeyMeasurementEqualityComparer"/>
		/// </summary>
		/// <param name="primaryMeasurementKey">The optional key of the attribute that is compared additionally to the part.</param>
		public PrimaryMeasurementKeyMeasurementEqualityComparer(ushort? primaryMeasurementKey)
		{
			_PrimaryMeasurementKey = primaryMeasurementKey;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		public bool Equals(Measurement m1, Measurement m2)
		{
			// Null is never equal, not even to null, so a null measurement forms its own group.
			if (m1 == null || m2 == null)
			{
				return false;
			}

			// The part always takes part in equality; the attribute is compared only when a key
			// was given.
			var equality = m1.PartUuid == m2.PartUuid;

			if (_PrimaryMeasurementKey != null)
			{
				equality = equality && Equals(m1[_PrimaryMeasurementKey.Value], m2[_PrimaryMeasurementKey.Value]);
			}

			return equality;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public int GetHashCode(Measurement obj)
		{
			var value = obj.PartUuid.GetHashCode();

			if (_PrimaryMeasurementKey != null)
			{
				var attributeValue = obj[_PrimaryMeasurementKey.Value];
				// A missing attribute value adds a fixed 1, so measurements of one part without
				// the attribute still hash alike and match in Equals.
				value ^= attributeValue != null ? attributeValue.GetHashCode() : 1;
			}

			return value;
		}
	}
}
