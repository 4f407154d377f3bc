/*
 * Returns a status text for an element. Report keeps these by name in ElementStatusInfoHandler.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public delegate string ElementStatusInfoDelegate(Element.Element element);
}
