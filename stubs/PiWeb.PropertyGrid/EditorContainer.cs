// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorContainer: the grid panel that holds the
// name column and the presenter of one editor entry.
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class EditorContainer : Grid
	{
	}
}
