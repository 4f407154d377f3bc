/*
 * Holds a line width as text in one settable property.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls
{
	public class CustomLineWidth
	{
		public string LineWidth { get; set; }
	}
}
