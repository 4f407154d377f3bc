// Stand-in for the outside layout controls of Zenlelio.WELVIREL.PiWeb.UI.Controls: AutoGrid (a grid), Resizer (a
// splitter between the parts of a grid), TwoWayScrollViewer and InteractiveScrollViewer (scroll viewers) and
// SearchTextBox (a text box for a search text).
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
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
		/// <summary>Raised when the search text changed.</summary>
		public event RoutedEventHandler Search;

		/// <summary>The box that the search text is typed into; the stand-in is that box itself.</summary>
		protected TextBox SearchBox => this;

		/// <summary>True when <paramref name="text"/> holds the search text, ignoring case; '*' stands for any characters.</summary>
		public bool SearchStringMatches(string text)
		{
			var pattern = string.Join(".*", (Text ?? string.Empty).Split('*').Select(Regex.Escape));
			return Regex.IsMatch(text ?? string.Empty, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			OnTextChanged();
		}

		/// <summary>Called after the search text changed; raises <see cref="Search"/>.</summary>
		protected virtual void OnTextChanged()
		{
			Search?.Invoke(this, new RoutedEventArgs());
		}
	}
}
