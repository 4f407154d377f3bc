/*
 * Checks that the numeric collection editor built over a multi-valued interval connector writes an
 * edited lower bound into every interval and leaves each interval's upper bound as it was.
 */
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;

namespace Report.Tests.Core
{
	/// <summary>The editors of the property grid, through their connectors.</summary>
	public class PropertyEditorTests
	{
		[Fact]
		public void EditingOneBoundOfSeveralIntervalsKeepsTheOtherBoundOfEach()
		{
			var intervals = new UniversalPropertyConnector<Interval>(new Interval(0, 5)) { Values = new[] { new Interval(0, 5), new Interval(1, 8) } };

			IntervalPropertyViewModel.ToNumericCollectionConnector(intervals).GetChild(0).Value = 0.5;

			Assert.Equal(new[] { (0.5, 5.0), (0.5, 8.0) }, intervals.Values.Select(i => (i.LowerBound, i.UpperBound)));
		}
	}
}
