// Stand-in for the data-service client library: parts and characteristics of the inspection plan.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public abstract class InspectionPlanBase : IAttributeItem
	{
		public Guid Uuid { get; set; }

		public PathInformation Path { get; set; }

		public Attribute[] Attributes { get; set; } = new Attribute[ 0 ];

		public string Comment { get; set; }

		public uint Version { get; set; }

		public DateTime Timestamp { get; set; }

		public override string ToString() => Path?.ToString() ?? Uuid.ToString();
	}

	public sealed class InspectionPlanPart : InspectionPlanBase
	{
		/// <summary>The time of the last change of the part's characteristics.</summary>
		public DateTime CharChangeDate { get; set; }
	}

	public class InspectionPlanCharacteristic : InspectionPlanBase
	{ }
}
