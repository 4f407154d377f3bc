// Stand-in for the outside inspection plan library: what a model knows about the children of an entity, and which descendants an enumeration returns.
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public enum InspectionPlanEntityChildrenState
	{
		/// <summary>The children have not been fetched yet.</summary>
		Unknown,
		NoChildren,
		HasChildren,
		None = NoChildren
	}

	public enum EnumerationMode
	{
		/// <summary>All descendants, parts and characteristics.</summary>
		All,
		/// <summary>All descendants, never the parent itself.</summary>
		AllExceptSelf,
		/// <summary>All descendants and the parent itself.</summary>
		DescendantsAndSelf,
		/// <summary>The parts below the parent.</summary>
		OnlyParts,
		/// <summary>All descendants, in the order and with the filter of the model.</summary>
		ReturnFilteredOrdered
	}
}
