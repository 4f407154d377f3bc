using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Base of the elements that plot the data of one characteristic binding in a grid; the audit
	/// outlier report marks those whose binding is an outlier. The plot elements themselves belong
	/// to the element library loaded as Report.Elements, which this build does not hold.
	/// </summary>
	public abstract class GridPlotElementBase : Element
	{
		protected GridPlotElementBase()
		{
		}

		protected GridPlotElementBase(UnitSize initialSize, AllowedTransformation allowedTransformations)
			: base(initialSize, allowedTransformations)
		{
		}
	}
}
