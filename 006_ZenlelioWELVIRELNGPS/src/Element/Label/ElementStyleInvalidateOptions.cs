/*
 * Two options telling whether a style change affects update or render.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	public enum ElementStyleInvalidateOptions
	{
		AffectsUpdate = 0x0,
		AffectsRender = 0x1,
	}
}
