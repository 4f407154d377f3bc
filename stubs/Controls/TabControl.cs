// Stand-in for the outside class Zenlelio.WELVIREL.Controls.TabControl: a Windows Forms tab control; the stand-in
// adds nothing to it.
namespace Zenlelio.WELVIREL.Controls
{
	public class TabControl : System.Windows.Forms.TabControl
	{
	}
}
