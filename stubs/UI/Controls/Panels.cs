// Stand-in for the outside layout controls of Zenlelio.WELVIREL.PiWeb.UI.Controls: AutoGrid (a grid), Resizer (a
// splitter between the parts of a grid), TwoWayScrollViewer and InteractiveScrollViewer (scroll viewers) and
// SearchTextBox (a text box for a search text).
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class AutoGrid : Grid
	{
	}

	public class Resizer : GridSplitter
	{
	}

	public class TwoWayScrollViewer : ScrollViewer
	{
		public TwoWayScrollViewer()
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}
	}

	public class InteractiveScrollViewer : ScrollViewer
	{
		public InteractiveScrollViewer()
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}
	}

	public class SearchTextBox : TextBox
	{
	}
}
