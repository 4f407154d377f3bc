// Stand-in for the data-service client library: a measurement (its attributes, without values).
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class SimpleMeasurement : IAttributeItem
	{
		/// <summary>The key of the measurement time attribute.</summary>
		public const ushort TimeKey = 4;

		public Guid Uuid { get; set; }

		public Guid PartUuid { get; set; }

		public Attribute[] Attributes { get; set; } = new Attribute[ 0 ];

		public DateTime Created { get; set; }

		public DateTime LastModified { get; set; }

		/// <summary>How many values of the measurement have which status; filled when the query asks for detailed statistics.</summary>
		public SimpleMeasurementStatus[] Status { get; set; }

		/// <summary>The measurement time (attribute 4), or null if it is missing.</summary>
		public DateTime? Time
		{
			get
			{
				var value = this.GetAttributeValue( TimeKey );
				return value != null && DateTime.TryParse( value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time ) ? time : (DateTime?)null;
			}
		}

		public DateTime TimeOrMinDate => Time ?? DateTime.MinValue;

		public DateTime TimeOrCreationDate => Time ?? Created;
	}

	/// <summary>The number of values of a measurement with one status (InTolerance, OutOfWarning, OutOfTolerance).</summary>
	public sealed class SimpleMeasurementStatus
	{
		public SimpleMeasurementStatus( string id, int count )
		{
			Id = id;
			Count = count;
		}

		public string Id { get; }

		public int Count { get; }
	}
}
