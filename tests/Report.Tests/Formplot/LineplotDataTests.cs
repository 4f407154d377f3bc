using System;
using System.Linq;
using Rect = System.Windows.Rect;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element.Formplots;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using static Report.Tests.Formplot.FormplotFiles;

namespace Report.Tests.Formplot
{
	/// <summary>
	/// The points and tolerances of read plots, computed as the line plot element computes them for drawing
	/// (its plot data, <see cref="MultiLineplotData"/>) and as every plot takes them from its points
	/// (<see cref="PointExtensions"/>). The drawn points themselves are WPF 3D points (PresentationCore) and are
	/// followed through the code only.
	/// </summary>
	public class LineplotDataTests
	{
		/// <summary>A straightness plot of 20 mm along X from X = 10, read back through the provider as the element gets it.</summary>
		private static FormplotItem<StraightnessPlot, LinePoint, LineGeometry> ReadLine(Tolerance tolerance, params LinePoint[] points) =>
			ReadLine(new Vector(1, 0, 0), tolerance, points);

		private static FormplotItem<StraightnessPlot, LinePoint, LineGeometry> ReadLine(Vector direction, Tolerance tolerance, params LinePoint[] points)
		{
			var plot = new StraightnessPlot { Tolerance = tolerance, ProjectionAxis = ProjectionAxis.XAxis };
			plot.Actual = new LineGeometry { Position = new Vector(10, 0, 0), Direction = direction, Length = 20 };
			plot.Segments.Add(new Segment<LinePoint, LineGeometry>("Line", SegmentTypes.Line, points));
			return (FormplotItem<StraightnessPlot, LinePoint, LineGeometry>)CreateProvider().Convert(PartAttachment(Write(plot), "Line.pltx")).Single();
		}

		private static MultiLineplotData PlotData(bool stackPlots, params FormplotItem<StraightnessPlot, LinePoint, LineGeometry>[] items) =>
			PlotData(segment => true, stackPlots, items);

		private static MultiLineplotData PlotData(Func<Segment<LinePoint, LineGeometry>, bool> isSegmentVisible, bool stackPlots, params FormplotItem<StraightnessPlot, LinePoint, LineGeometry>[] items) =>
			new MultiLineplotData(isSegmentVisible, new GenericMultiFormplotData<StraightnessPlot, LinePoint, LineGeometry>(items.Select(i => new GenericFormplotData<StraightnessPlot, LinePoint, LineGeometry>(i)).ToArray()), stackPlots);

		[Fact]
		public void TheLinePlotSpansThePointPositionsAndTheDeviationsWithTheToleranceBand()
		{
			var item = ReadLine(new Tolerance(-0.05, 0.05), new LinePoint(0, 0.02), new LinePoint(0.5, 0.08) { State = PointState.Outlier }, new LinePoint(1, -0.01));

			var data = PlotData(true, item);

			// X: 10 + position * 20 for every point; Y: the tolerance band, the outlier left out by the default filter.
			Assert.Equal(new Rect(10, -0.05, 20, 0.1), data.PlotArea);
			// A filter that shows outliers takes it in.
			data.SetPointFilter((int)PointState.Outlier);
			Assert.Equal(0.08, data.MaxY);
			Assert.Equal(0.05, data.SubLineplots.Single().GetUnambiguousGlobalTolerance().Upper);
		}

		[Fact]
		public void ALineAgainstTheProjectionAxisRunsBackFromItsStart()
		{
			var item = ReadLine(new Vector(-1, 0, 0), new Tolerance(-0.05, 0.05), new LinePoint(0, 0.02), new LinePoint(1, -0.01));

			// X: 10 - position * 20, from the start at X = 10 back to X = -10.
			Assert.Equal(new Rect(-10, -0.05, 20, 0.1), PlotData(true, item).PlotArea);
		}

		[Fact]
		public void PlotsDrawnTogetherHaveACommonToleranceOnlyWhenEveryPlotHasTheSame()
		{
			var first = ReadLine(new Tolerance(-0.05, 0.05), new LinePoint(0, 0.01));
			var same = ReadLine(new Tolerance(-0.05, 0.05), new LinePoint(0, 0.02));
			var without = ReadLine(null, new LinePoint(0, 0.03));

			Assert.Equal(0.05, PlotData(true, first, same).SubLineplots.Single().GetUnambiguousGlobalTolerance().Upper);
			// A plot without a tolerance disagrees with one that has it, whichever comes first.
			Assert.Null(PlotData(true, first, without).SubLineplots.Single().GetUnambiguousGlobalTolerance());
			Assert.Null(PlotData(true, without, first).SubLineplots.Single().GetUnambiguousGlobalTolerance());
			// Plots not stacked are drawn one below the other.
			Assert.Equal(2, PlotData(false, first, same).SubLineplots.Count);
		}

		[Fact]
		public void APlotWhoseSegmentsAreShownLaterGetsAColorOfItsOwn()
		{
			var first = ReadLine(null, new LinePoint(0, 0.01));
			var second = ReadLine(null, new LinePoint(0, 0.02));
			var showFirst = false;
			var data = PlotData(segment => showFirst || !first.Data.Segments.Contains(segment), true, first, second);

			showFirst = true;
			data.UpdatedSegmentSelection();

			Assert.Equal(new[] { 1, 0 }, new[] { first, second }.Select(i => data.CharacteristicDictionary[i.Data].Index));
		}

		[Fact]
		public void APointTakesItsOwnToleranceElseThePlotsAndWarnsAtThreeQuartersOfIt()
		{
			var item = ReadLine(new Tolerance(-0.1, 0.1), new LinePoint(0, 0.01) { Tolerance = new Tolerance(-0.2, 0.2) { WarningLevel = 0.5 } }, new LinePoint(1, 0.01) { Tolerance = new Tolerance() });
			var own = item.Data.Points.First();
			var plots = item.Data.Points.Last();

			Assert.Equal(0.2, own.GetTolerance().Upper);
			Assert.Equal(0.1, own.GetWarningLimit().Upper.Value, 12);
			// An empty tolerance of its own counts as none.
			Assert.Equal(0.1, plots.GetTolerance().Upper);
			Assert.Equal(-0.075, plots.GetWarningLimit().Lower.Value, 12);
			// A plot without a tolerance gives an empty one, so there are limits but no warning band.
			var free = ReadLine(null, new LinePoint(0, 0.01)).Data.Points.Single();
			Assert.True(free.GetTolerance().IsEmpty);
		}
	}
}
