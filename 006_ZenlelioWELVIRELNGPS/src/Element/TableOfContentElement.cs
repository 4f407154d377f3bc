using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Base of the table of contents elements; the audit outlier report keeps pages holding one as
	/// long as other pages remain. The element itself belongs to the element library loaded as
	/// Report.Elements, which this build does not hold.
	/// </summary>
	public abstract class TableOfContentElement : Element
	{
		protected TableOfContentElement()
		{
		}

		protected TableOfContentElement(UnitSize initialSize, AllowedTransformation allowedTransformations)
			: base(initialSize, allowedTransformations)
		{
		}
	}
}
