using System;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Report.Tests.Core
{
	/// <summary>
	/// Element data that needs no WPF: the values the selection criteria are listed by.
	/// </summary>
	public class ElementDataTests
	{
		[Fact]
		public void SelectionValuesSortByAscendingSortKeyBeforeThoseWithout()
		{
			var values = new[]
			{
				new ElementSelectionValue("Group", "x", "Item 10", null),
				new ElementSelectionValue("Group", "z", "Z", null, null, 2),
				new ElementSelectionValue("Group", "y", "Item 2", null),
				new ElementSelectionValue("Group", "a", "A", null, null, 1)
			};

			Array.Sort(values);

			Assert.Equal(new[] { "A", "Z", "Item 2", "Item 10" }, values.Select(v => v.Text));
		}
	}
}
