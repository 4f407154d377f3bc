/*
 * Turns straightness-plot data into a list of LineplotData sub-plots plus their combined extent.
 * The constructor and each setter store options and call UpdatePlotData. That method first
 * regroups the visible segments into sub-plots and then merges their min and max values into
 * PlotArea. Visibility comes from the supplied predicate, so UpdatedSegmentSelection must be
 * called after whatever drives that predicate changes. Each sub-plot receives this instance, and
 * CharacteristicDictionary hands out one color index per plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot {
  public class MultiLineplotData {
    private const int DefaultPlotPointFilter = 0;

    /// <summary>
    /// Applied through Where to each entry's segments on every rebuild. Segments it rejects join no
    /// sub-plot.
    /// </summary>
    private readonly Func<Segment<LinePoint, LineGeometry>, bool> _IsSegmentVisible;


    public MultiLineplotData( Func<Segment<LinePoint, LineGeometry>, bool> isSegmentVisible, GenericMultiFormplotData<StraightnessPlot, LinePoint, LineGeometry> plotData,
                              bool stackPlotData = true, bool stackSegmentData = true, bool spreadPointsEvently = false, int plotPointFilter = DefaultPlotPointFilter, bool connectSegments = false ) {
      _IsSegmentVisible = isSegmentVisible;

      RawPlotData = plotData;

      StackPlotData = stackPlotData;
      StackSegmentData = stackSegmentData;
      SpreadPointsEvenly = spreadPointsEvently;
      PlotPointFilter = plotPointFilter;
      ConnectSegments = connectSegments;

      CharacteristicDictionary = new Dictionary<Formplot<LinePoint, LineGeometry>, CharacteristicInfo>();

      UpdatePlotData();
    }

    public List<LineplotData> SubLineplots { get; } = new List<LineplotData>();
    /// <summary>
    /// Stays Empty whenever the rebuild finds no usable extent.
    /// </summary>
    public Rect PlotArea { get; private set; } = Rect.Empty;

    public GenericMultiFormplotData<StraightnessPlot, LinePoint, LineGeometry> RawPlotData { get; }

    private bool StackPlotData { get; set; }
    private bool StackSegmentData { get; set; }

    private bool SpreadPointsEvenly { get; set; }

    private int PlotPointFilter { get; set; }

    private bool ConnectSegments { get; set; }

    public Dictionary<Formplot<LinePoint, LineGeometry>, CharacteristicInfo> CharacteristicDictionary { get; }

    /// <summary>
    /// Null when no sub-plot reports a value for that bound.
    /// </summary>
    public double? MinX { get; private set; }
    public double? MaxX { get; private set; }
    public double? MinY { get; private set; }
    public double? MaxY { get; private set; }

    public void SetEvenPointSpreading( bool spreadPointsEvenly ) {
      SpreadPointsEvenly = spreadPointsEvenly;
      UpdatePlotData();
    }

    public void SetDataStacking( bool stackPlotData, bool stackSegmentData ) {
      StackPlotData = stackPlotData;
      StackSegmentData = stackSegmentData;
      UpdatePlotData();
    }

    public void SetSegmentConnecting( bool connectSegments ) {
      ConnectSegments = connectSegments;
      UpdatePlotData();
    }

    public void SetPointFilter( int plotPointFilter ) {
      PlotPointFilter = plotPointFilter;
      UpdatePlotData();
    }

    public void UpdatedSegmentSelection() {
      UpdatePlotData();
    }

    private void UpdatePlotData() {
      CalculatePlotData();
      CalculatePlotArea();
    }

    private void CalculatePlotArea() {
      // A null side is ignored and two nulls give null. Example: Min(null, 3) is 3, and Min(2, 3)
      // is 2.
      double? CalculateMinimum( double? value1, double? value2 ) {
        if ( value1.HasValue && value2.HasValue )
          return Math.Min( value1.Value, value2.Value );
        return value1 ?? value2;
      }

      double? CalculateMaximum( double? value1, double? value2 ) {
        if ( value1.HasValue && value2.HasValue )
          return Math.Max( value1.Value, value2.Value );
        return value1 ?? value2;
      }

      MinX = MaxX = MinY = MaxY = null;
      foreach ( var subLineplot in SubLineplots ) {
        MinX = CalculateMinimum( MinX, subLineplot.MinX );
        MaxX = CalculateMaximum( MaxX, subLineplot.MaxX );
        MinY = CalculateMinimum( MinY, subLineplot.MinY );
        MaxY = CalculateMaximum( MaxY, subLineplot.MaxY );
      }

      // When only a y range exists, x is set to -1 to 1 so the area still has a width of 2.
      if ( (MinY != null) && (MaxY != null) && (MinX == null) && (MaxX == null) ) {
        MinX = -1;
        MaxX = 1;
      }

      PlotArea = Rect.Empty;
      double? yPosition = MinY;
      // Lifted arithmetic yields null when either bound is null, which the next check turns into
      // an empty area.
      double? height = MaxY - MinY;
      double? xPosition = MinX;
      double? width = MaxX - MinX;

      if ( (xPosition == null) || (yPosition == null) || (width == null) || (height == null) )
        return;
      if ( double.IsNaN( xPosition.Value ) || double.IsNaN( yPosition.Value ) || double.IsNaN( width.Value ) || double.IsNaN( height.Value ) )
        return;

      PlotArea = new Rect( xPosition.Value, yPosition.Value, width.Value, height.Value );
    }

    private void CalculatePlotData() {
      SubLineplots.Clear();

      // Numbering continues after the colors already handed out.
      var currentColor = CharacteristicDictionary.Count;

      // The list starts with one empty group, so the rebuild always yields at least one sub-plot.
      var plots = new List<List<Segment<LinePoint, LineGeometry>>>();
      var segments = new List<Segment<LinePoint, LineGeometry>>();
      plots.Add( segments );

      if ( RawPlotData != null ) {
        var plotName = string.Empty;
        foreach ( var data in RawPlotData.Data ) {
          // True when the name is empty or differs from the previous entry's name. Example: names
          // A, A, B give true, false, true, so only the first of the consecutive A entries can
          // receive a color.
          var plotProvided = string.IsNullOrEmpty( data.Formplot.Name ) || !plotName.Equals( data.Formplot.Name );
          plotName = data.Formplot.Name;
          // Stacking sends every entry to the first group. Otherwise each entry starts a new
          // group, unless the current group is still empty and can be reused.
          if ( StackPlotData )
            segments = plots[0];
          else if ( !segments.IsEmpty() ) {
            segments = new List<Segment<LinePoint, LineGeometry>>();
            plots.Add( segments );
          }

          var atLeastOneIsNotEmpty = false;
          foreach ( var segment in data.Formplot.Data.Segments.Where( _IsSegmentVisible ) ) {
            // Without segment stacking, every segment gets its own group. Example: two entries
            // with 2 and 1 visible segments and both flags off give three groups of one segment
            // each.
            if ( !StackSegmentData && !segments.IsEmpty() ) {
              segments = new List<Segment<LinePoint, LineGeometry>>();
              plots.Add( segments );
            }

            segments.Add( segment );

            atLeastOneIsNotEmpty = true;
          }

          // Colors are handed out in order of first visible appearance. The dictionary is never
          // cleared, so a plot keeps its color across rebuilds and new entries continue counting
          // after the colors already handed out.
          if ( atLeastOneIsNotEmpty && plotProvided && !CharacteristicDictionary.ContainsKey( data.Formplot.Data ) ) {
            CharacteristicDictionary.Add( data.Formplot.Data, new CharacteristicInfo( currentColor ) );
            currentColor++;
          }
        }
      }

      var lastIndex = plots.Count - 1;
      // Only the last group can be left empty, and it is dropped unless it is the sole group.
      // Input with no visible segments therefore still yields one empty sub-plot.
      if ( (lastIndex > 0) && plots[lastIndex].IsEmpty() )
        plots.RemoveAt( lastIndex );

      foreach ( var plot in plots )
        SubLineplots.Add( new LineplotData( plot, SpreadPointsEvenly, PlotPointFilter, ConnectSegments, this ) );
    }

    public bool HasData() {
      // True even when the raw data holds no entries. HasCharacteristics additionally requires at
      // least one entry.
      return RawPlotData != null;
    }

    public bool HasCharacteristics() {
      return RawPlotData != null && !RawPlotData.Data.IsEmpty();
    }
  }
}
