/*
 * Shapes that can be drawn at a line's end, including none.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	public enum LineCapType
	{
		None,
		Arrow,
		Diamond,
		Ellipse,
		Rectangle,
		Triangle,
		ClosedSemicircle
	}
}
