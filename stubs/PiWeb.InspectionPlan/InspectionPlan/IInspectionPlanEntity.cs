// Stand-in for the outside inspection plan library: a part or characteristic of the inspection plan with its attributes and history.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public interface IInspectionPlanEntity : IAttributeCollection
	{
		Guid Uuid { get; }

		PathInformation Path { get; }

		/// <summary>The last element of the path.</summary>
		string Name { get; }

		InspectionPlanEntity Type { get; }

		uint Version { get; }

		DateTime Timestamp { get; }

		string Comment { get; }

		/// <summary>The entity one level up, or null.</summary>
		IInspectionPlanEntity Parent { get; }

		/// <summary>The value of the attribute, or null.</summary>
		object this[ ushort key ] { get; }

		/// <summary>The value of the attribute as it was at <paramref name="time"/>.</summary>
		object this[ ushort key, DateTime time ] { get; }

		/// <summary>The version of this entity that was valid at <paramref name="time"/>, or null when no history is known.</summary>
		IInspectionPlanEntity this[ DateTime time ] { get; }

		IEnumerable<AttributeValue> GetAllAttributes();
	}
}
