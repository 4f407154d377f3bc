/*
 * Builds the 3D scene groups for a measurement band drawn along CAD characteristic points: a
 * filled tolerance band, a value fill, peak lines, and polylines for nominal, actual, mean,
 * minimum, maximum and limit values. Build first picks one of two modes for the whole plot,
 * min-max or simple measurement, and then draws each run of usable points that EnumerateSegments
 * yields. Each run is a DataItem array whose positions are nominal positions moved along the point
 * direction by scaled deviations. Tooltip entries are added to the optional shared dictionary
 * while runs are drawn. The drawing helpers return an empty array instead of an empty group, so
 * Build can append their results unconditionally.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using MathHelper = Zenlelio.WELVIREL.NGPS.Globals.MathHelper;
using CommonColors = Zenlelio.WELVIREL.PiWeb.UI.Colors.CommonColors;
using Math = System.Math;
using PageStatus = Zenlelio.WELVIREL.NGPS.Data.PageStatus;

#endregion

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    #region Class BandShapeBuilder

	/// <summary>
	/// Turns the plot data of the base class into scene groups using the pens, brushes and modes of
	/// a BandVisualization; one instance draws with one render device.
	/// </summary>
	internal class BandShapeBuilder : ShapeBuilder
	{
        #region Methods

        /// <summary>
        /// The tooltip dictionary is optional: when it is null, every tooltip method returns
        /// without adding anything, and drawing is unaffected.
        /// </summary>
        public BandShapeBuilder( BandVisualization visualization, CadPlotDataHelper plotDataHelper, RenderDevice renderDevice, MultiDictionary<Point3D, TooltipInformation> tooltips = null )
			:base(plotDataHelper)
		{
            if (visualization == null)
			{
				throw new ArgumentNullException(nameof(visualization));
			}
            if (plotDataHelper == null)
            {
                throw new ArgumentNullException(nameof(plotDataHelper));
            }
            if (renderDevice == null)
            {
                throw new ArgumentNullException(nameof(renderDevice));
            }

            _Visualization = visualization;
            _RenderDevice = renderDevice;
			_Tooltips = tooltips;
		}

		/// <summary>
		/// Adds one tooltip per characteristic point, keyed by its nominal position. The tag is
		/// cast with "as", so a tag of another type gives a tooltip with a null entity. Build calls
		/// this once, before any run is drawn.
		/// </summary>
		private void CreateCharacteristicTooltipList()
		{
			if (_Tooltips != null)
			{
				foreach (var point in PlotDataHelper.CharacteristicPoints)
				{
                    _Tooltips.Add( point.Value.Position, new TooltipInformation( point.Value.Tag as PiWeb.InspectionPlan.IInspectionPlanEntity ) );
                }
			}
		}

		/// <summary>
		/// Only items with range data get a tooltip, keyed by the converted actual position. This
		/// skips the crossing items that ToSegmentWithNominalIntersectionPoints inserts, because
		/// they carry no RangeData.
		/// </summary>
		private void CreateSimpleMeasurementTooltipList(DataItem[] segment)
		{
			if (_Tooltips != null)
			{
				foreach (var d in segment.Where(item => item.RangeData != null))
				{
					_Tooltips.Add(d.Actual.Value.Convert(), 
                        new TooltipInformation( d.RangeData.SingleValue.DataItem.MeasurementValue?.Characteristic, d.RangeData.SingleValue.DataItem ));
				}
			}
		}

		/// <summary>
		/// For each item with a mean and range data, adds up to three tooltips: at the minimum
		/// position, at the maximum position and at the mean position. The mean tooltip shows the
		/// deviation of the mean from nominal, and it is added only when the maximum's
		/// characteristic is known.
		/// </summary>
		private void CreateMinMaxRangeTooltipList(DataItem[] segment)
		{
			if (_Tooltips != null)
			{
				foreach (var d in segment.Where(item => item.Mean.HasValue && item.HasRangeData))
				{
                    _Tooltips.Add(d.Minimum.Value.Convert(),
                        new TooltipInformation( TooltipInformationValue.MinimumValue(), d.RangeData.Minimum.DataItem.MeasurementValue?.Characteristic, d.RangeData.Minimum.DataItem ) );
                    _Tooltips.Add(d.Maximum.Value.Convert(),
                        new TooltipInformation( TooltipInformationValue.MaximumValue(), d.RangeData.Maximum.DataItem.MeasurementValue?.Characteristic, d.RangeData.Maximum.DataItem ) );

                    var ipe = d.RangeData.Maximum.DataItem.MeasurementValue?.Characteristic;
                    if( ipe != null )
                    {
                        // The characteristic's own number of decimals wins. The global unit
                        // precision is used only when it gives none.
                        int digits = ipe.GetDecimals() ?? Zenlelio.WELVIREL.Globals.UnitValue.DecimalPrecision;
                        _Tooltips.Add(d.Mean.Value.Convert(),
                            new TooltipInformation( TooltipInformationValue.MeanValue(d.RangeData.MeanValue.Value - d.RangeData.Nominal, digits), ipe, null ) );
                    }                    
                }
			}
		}

		/// <summary>
		/// Draws one line from nominal to actual for each item that has a single value and an
		/// actual position. When in-tolerance, two guide lines are added. Every line goes into one
		/// top-most line group.
		/// </summary>
		private StaticShapeGroup[] DrawSimplePeaks(DataItem[] segment)
		{
			if (!_Visualization.PeaksVisible)
			{
                return new StaticShapeGroup[0];
			}

            var peakLineBuilder = StaticShapeGroup.Create<LineResource>(_RenderDevice);

			var tolBandPeakAppearance = CreateLineAppearance(_Visualization.ToleranceBandPeakLinePen);
			var defaultAppearance = CreateLineAppearance(_Visualization.DefaultPeakPen);
			var redRangeAppearance = CreateLineAppearance(_Visualization.RedRangePeakPen);
			var yellowRangeAppearance = CreateLineAppearance(_Visualization.YellowRangePeakPen);

			foreach (var point in segment)
			{
				var dataItem = point.RangeData?.SingleValue?.DataItem;

				if (dataItem != null && point.Actual.HasValue)
				{
					var appearance = defaultAppearance;

					// Status colouring only applies while red limits are shown. Error is checked
					// first, so an error item stays red, and yellow needs the yellow limits to be
					// shown as well. Any other status keeps the default pen.
					if (_Visualization.ShowRedRangeLimit)
					{
						if (dataItem.PageStatus == PageStatus.PageStatusFlag.Error)
						{
							appearance = redRangeAppearance;
						}
						else if (_Visualization.ShowYellowRangeLimit && dataItem.PageStatus == PageStatus.PageStatusFlag.Warning)
						{
							appearance = yellowRangeAppearance;
						}
					}

                    peakLineBuilder.NewShape(appearance);
                    peakLineBuilder.Add(GeometryResourceBuilder.CreateLine(point.Nominal, point.Actual.Value));

					// Guide lines are drawn only when the tolerance usage is strictly between -1
					// and 1 and both limits exist. Example: a usage of 0.4 links actual to the
					// upper limit and nominal to the lower limit. A usage of -0.4, or exactly 0,
					// takes the other branch. A usage of 1.2 draws no guide lines.
					if (dataItem.ToleranceUsage.HasValue && point.LowerTol.HasValue && point.UpperTol.HasValue)
					{
						if (Math.Abs(dataItem.ToleranceUsage.Value) < 1)
						{
							if (dataItem.ToleranceUsage > 0)
							{
								DrawPolyLine(new[] { point.Actual.Value, point.UpperTol.Value }, peakLineBuilder, tolBandPeakAppearance);
								DrawPolyLine(new[] { point.Nominal, point.LowerTol.Value }, peakLineBuilder, tolBandPeakAppearance);
							}
							else
							{
								DrawPolyLine(new[] { point.Actual.Value, point.LowerTol.Value }, peakLineBuilder, tolBandPeakAppearance);
								DrawPolyLine(new[] { point.Nominal, point.UpperTol.Value }, peakLineBuilder, tolBandPeakAppearance);
							}
						}
					}
				}
			}

            // A shape id of zero is taken as nothing drawn, so an empty array is returned instead
            // of an empty group.
            if( peakLineBuilder.CurrentShapeId == 0 )
            {
                return new StaticShapeGroup[0];
            }

            var result = peakLineBuilder.ToShapeGroup();
            // Top-most groups are drawn over the model, so peaks stay visible where they pass
            // through the part.
            result.IsTopMost = true;

            return new[] { result };
		}

        /// <summary>
        /// Min-max counterpart of DrawSimplePeaks. For each item with both extremes and range data,
        /// it draws one line from the minimum to the maximum position. That line is red or yellow
        /// when either extreme's data item has that status.
        /// </summary>
        private StaticShapeGroup[] DrawMinMaxPeaks(DataItem[] segment)
        {
            if( !_Visualization.PeaksVisible )
            {
                return new StaticShapeGroup[0];
            }

            var peakLineBuilder = StaticShapeGroup.Create<LineResource>(_RenderDevice);

            var tolBandPeakAppearance = CreateLineAppearance(_Visualization.ToleranceBandPeakLinePen);
            var defaultAppearance = CreateLineAppearance(_Visualization.DefaultPeakPen);
            var redRangeAppearance = CreateLineAppearance(_Visualization.RedRangePeakPen);
            var yellowRangeAppearance = CreateLineAppearance(_Visualization.YellowRangePeakPen);

            foreach( var point in segment )
            {
                if( point.Minimum.HasValue && point.Maximum.HasValue && point.HasRangeData )
                {
                    var appearance = defaultAppearance;

                    if( _Visualization.ShowRedRangeLimit )
                    {
                        if( point.RangeData.Maximum.DataItem.PageStatus == PageStatus.PageStatusFlag.Error ||
                            point.RangeData.Minimum.DataItem.PageStatus == PageStatus.PageStatusFlag.Error )
                        {
                            appearance = redRangeAppearance;
                        }
                        else if( _Visualization.ShowYellowRangeLimit )
                        {
                            if( point.RangeData.Maximum.DataItem.PageStatus == PageStatus.PageStatusFlag.Warning ||
                                point.RangeData.Minimum.DataItem.PageStatus == PageStatus.PageStatusFlag.Warning )
                            {
                                appearance = yellowRangeAppearance;
                            }
                        }
                    }

                    // The guide lines that follow use the same builder, so each gets its own shape
                    // through DrawPolyLine. Example: a maximum usage of 0.6 links the maximum
                    // position to the upper tolerance position.
                    peakLineBuilder.NewShape(appearance);
                    peakLineBuilder.Add(GeometryResourceBuilder.CreateLine(point.Minimum.Value, point.Maximum.Value));

                    // A null tolerance usage compares false in C#, so no guide line is drawn for
                    // it. A guide line is also skipped when its tolerance limit is missing.
                    if( point.RangeData.Maximum.DataItem.ToleranceUsage < 1 && point.UpperTol.HasValue )
                    {
                        DrawPolyLine( new[] { point.Maximum.Value, point.UpperTol.Value }, peakLineBuilder, tolBandPeakAppearance );
                    }
                    if( point.RangeData.Minimum.DataItem.ToleranceUsage < 1 && point.LowerTol.HasValue )
                    {
                        DrawPolyLine( new[] { point.Minimum.Value, point.LowerTol.Value }, peakLineBuilder, tolBandPeakAppearance );
                    }
                }
            }

            if( peakLineBuilder.CurrentShapeId == 0 )
            {
                return new StaticShapeGroup[0];
            }

            var result = peakLineBuilder.ToShapeGroup();
            result.IsTopMost = true;

            return new[] { result };
        }

		/// <summary>
		/// The lower and upper lists are filtered separately, and DrawRange pairs them by index.
		/// Example: in a run of 5 items where one has no upper limit, 5 lower and 4 upper positions
		/// give no band at all.
		/// </summary>
		private StaticShapeGroup[] DrawToleranceRange(DataItem[] segment)
		{
			var lower = segment.Where(p => p.LowerTol.HasValue).Select(s => s.LowerTol.Value).ToArray();
			var upper = segment.Where(p => p.UpperTol.HasValue).Select(s => s.UpperTol.Value).ToArray();

			return DrawRange(lower, upper, _Visualization.ToleranceBandBrush);
		}

        /// <summary>
        /// Fills the area between nominal and actual in one of three ways. With None, or any mode
        /// not handled here, nothing is drawn. Colored uses one brush through DrawRange.
        /// ToleranceUsage uses per-vertex colours.
        /// </summary>
        private StaticShapeGroup[] DrawSimpleRange(DataItem[] segment)
		{
			if (_Visualization.ValueFillMode == ValueFillMode.None)
			{
                return new StaticShapeGroup[0];
			}

			if (_Visualization.ValueFillMode == ValueFillMode.Colored)
			{
                // The nominal list contains every item, but the value list contains only items
                // with an actual position. A run in which any item lacks an actual position
                // therefore has unequal counts, and DrawRange skips the fill.
                var values = segment.Where(p => p.Actual.HasValue).Select(s => s.Actual.Value).ToArray();
                var nominals = segment.Select(s => s.Nominal).ToArray();
                return DrawRange(nominals, values, _Visualization.ValuesBrush);
			}

            if( _Visualization.ValueFillMode == ValueFillMode.ToleranceUsage )
            {
                var builder = StaticShapeGroup.Create<ColoredMeshResource>(_RenderDevice);

                // This colour goes on the two nominal corners of every quad. It is the Ok status
                // colour in traffic-light mode, and otherwise the colour scale at zero usage.
                var colorActual = (_Visualization.ColorMode == InteractiveSelritraImageColorMode.TrafficLight ? PageStatus.PageStatusFlag.Ok.GetColor() : _Visualization.ColorScale.GetWpfColor(0f)).Convert();

		        // Consecutive items form one quad each, with corners nominal1, actual1, actual2,
		        // nominal2. The actual corners use GetColor. For an inserted crossing item
		        // RangeData is null, so GetColor receives null and returns the same zero-usage
		        // colour as the nominal corners. The fill therefore fades to that colour where the
		        // values cross nominal.
		        foreach (var tuple in CreateDataItemGroups(segment))
		        {
                    // The indices 0,2,3 and 0,1,2 split the quad into the triangles (nominal1,
                    // actual2, nominal2) and (nominal1, actual1, actual2).
                    DrawRectangle(tuple.Item1.Nominal, tuple.Item1.Actual.Value, tuple.Item2.Actual.Value, tuple.Item2.Nominal,
                        colorActual, GetSimplexColor(tuple.Item1?.RangeData?.SingleValue), GetSimplexColor(tuple.Item2?.RangeData?.SingleValue),
                        colorActual, builder);
                }
		        if (builder.CurrentShapeId == 0)
		        {
		            return new StaticShapeGroup[0];
		        }

                var shape = builder.ToShapeGroup();
                // Lighting is switched off so that the vertex colours appear as given.
                shape.IsLighted = false;
                shape.IsTopMost = true;
		        return new []{shape};
            }

            return new StaticShapeGroup[0];
		}

        /// <summary>
        /// Fills the area between minimum and maximum. In Colored mode this is one brush through
        /// DrawRange, with the same count rule as DrawSimpleRange. In ToleranceUsage mode each pair
        /// of neighbouring items becomes a quad textured with a gradient.
        /// </summary>
        private StaticShapeGroup[] DrawMinMaxRange(DataItem[] segment)
		{
			if (_Visualization.ValueFillMode == ValueFillMode.None)
			{
                return new StaticShapeGroup[0];
			}

			if (_Visualization.ValueFillMode == ValueFillMode.Colored)
			{
				var minValues = segment.Where(p => p.Minimum.HasValue).Select(s => s.Minimum.Value).ToArray();
				var maxValues = segment.Where(p => p.Maximum.HasValue).Select(s => s.Maximum.Value).ToArray();
				return DrawRange(minValues, maxValues, _Visualization.ValuesBrush);
			}

		    if (_Visualization.ValueFillMode == ValueFillMode.ToleranceUsage)
		    {
                var histogramSegment = ToMinMaxSegmentWithIntersectionPoints( segment ).ToArray();
		        if (histogramSegment.Length == 0)
		        {
		            return new StaticShapeGroup[0];
		        }
                
                // The texture coordinate v = (usage + 1) / 2 maps a tolerance usage of -1..1 onto
                // 0..1. Example: a usage of -1 gives 0, 0 gives 0.5, 0.5 gives 0.75 and 1 gives 1.
                // The u coordinate is always 0, so only the vertical gradient of the texture
                // matters.
                var builder = StaticShapeGroup.Create<TexturedMeshResource>(_RenderDevice);
                foreach (var rectangle in histogramSegment)
		        {
                    builder.NewShape();
                    // The corners are min1, min2, max2, max1, so the indices 0,2,3 and 0,1,2 form
                    // the triangles (min1, max2, max1) and (min1, min2, max2).
                    builder.Add(GeometryResourceBuilder.CreateMesh(
                        new[] { rectangle.Minimum1Position, rectangle.Minimum2Position, rectangle.Maximum2Position, rectangle.Maximum1Position },
                        new[] {
                            new Position2(0, (rectangle.Minimum1ToleranceUsage + 1) / 2),
                            new Position2(0, (rectangle.Minimum2ToleranceUsage + 1) / 2),
                            new Position2(0, (rectangle.Maximum2ToleranceUsage + 1) / 2),
                            new Position2(0, (rectangle.Maximum1ToleranceUsage + 1) / 2)
                        },
                        new[] { 0, 2, 3, 0, 1, 2 }));
                }
		        if (builder.CurrentShapeId == 0)
		        {
		            return new StaticShapeGroup[0];
		        }

                var shape = builder.ToShapeGroup();


                // The colours come from the texture, on a white base colour. With clamp-to-border
                // addressing, a usage outside -1..1 gives v outside 0..1, which samples the border
                // instead of wrapping around.
                shape.Appearance = AppearanceBuilder.Create().SetColor(Color3.White)
                    .SetTexture(new TextureReference(Texture.FromStream(_RenderDevice, CreateMinMaxTexture())))
                    .SetTextureSamplingParameters(new TextureSamplingParameters(TextureAddressMode.ClampToBorder, TextureAddressMode.ClampToBorder,
                        TextureFilterMode.Anisotropic, TextureFilterMode.Anisotropic, TextureFilterMode.Anisotropic)).ToAppearance();

		        shape.IsTopMost = true;
		        shape.IsLighted = false;
		        shape.TexturingHint = TexturingHint.AlwaysDisplay;

                return new []{shape};
            }

            return new StaticShapeGroup[0];
		}

        /// <summary>
        /// Builds the gradient texture that DrawMinMaxRange samples. The gradient runs top to
        /// bottom, from offset 0 to 1, and is rendered into a rectangle, rasterized, PNG-encoded
        /// and returned as a stream for Texture.FromStream.
        /// </summary>
        private Stream CreateMinMaxTexture()
        {
            Brush histogramBrush;
            if (_Visualization.ColorMode == InteractiveSelritraImageColorMode.TrafficLight)
            {
                // In the red-green setting, red is at both ends and green is at the middle.
                // Through v = (usage + 1) / 2, a usage of 0 is green and ±1 is red. The other
                // setting also places yellow at offsets 0.25 and 0.75, which is a usage of ±0.5.
                if (_Visualization.QualityTrafficLightClassificationSettings.Colors == QualityTrafficLightColors.RedGreen)
                {
                    histogramBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 1), ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation,
                        GradientStops = new GradientStopCollection(new[]
                        {
                            new GradientStop(CommonColors.IconsRedColor, 0),
                            new GradientStop(CommonColors.IconsGreenColor, 0.5),
                            new GradientStop(CommonColors.IconsRedColor, 1)
                        })
                    };
                }
                else
                {
                    histogramBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 1), ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation,
                        GradientStops = new GradientStopCollection(new[]
                        {
                            new GradientStop(CommonColors.IconsRedColor, 0),
                            new GradientStop(CommonColors.IconsYellowColor, 0.25),
                            new GradientStop(CommonColors.IconsGreenColor, 0.5),
                            new GradientStop(CommonColors.IconsYellowColor, 0.75),
                            new GradientStop(CommonColors.IconsRedColor, 1)
                        })
                    };
                }
                // Freezing makes the brush unmodifiable, as WPF allows for freezable objects
                // before they are rendered.
                histogramBrush.Freeze();
            }
            else
            {
                // Samples the colour scale at 256 evenly spaced values. Stop i sits at offset
                // i/256 with the colour of value min + i*(max-min)/256. Example: with min -1 and
                // max 1, stop 128 sits at offset 0.5 with the colour for 0. The last stop is at
                // 255/256, not at 1.
                var min = _Visualization.ColorScale.MinValue;
                var max = _Visualization.ColorScale.MaxValue;
                var stops = new List<GradientStop>(256);
                for( var i = 0; i < 256; i++ )
                {
                    var value = min + i * (max - min) / 256;
                    var color = _Visualization.ColorScale.GetWpfColor(value);
                    stops.Add(new GradientStop(color, i / 256.0));
                }
                histogramBrush = new LinearGradientBrush
                {
                    StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 1), ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation,
                    GradientStops = new GradientStopCollection(stops)
                };
                histogramBrush.Freeze();
            }            

            var drawingGroup = new DrawingGroup();
            using( var dc = drawingGroup.Open() )
            {
                dc.DrawRectangle(histogramBrush, null, new Rect(new Size(256, 256)));
            }

            return drawingGroup.ToBitmap(1, 256, 96, 96)
                .EncodeBitmap(new PngBitmapEncoder())
                .ToStream();
        }

		/// <summary>
		/// Returns the run with an extra item inserted wherever the single values of two
		/// neighbouring items differ in sign. The result can be up to twice as long. The caller
		/// must pass a non-empty array, since the first item is read without a check.
		/// </summary>
		private static DataItem[] ToSegmentWithNominalIntersectionPoints(DataItem[] segment)
		{
			var result = new List<DataItem>(segment.Length * 2);
			result.Add(segment[0]);

			var previousSegment = segment[0];
			// The previous item is always one of the input items, never an inserted one, so its
			// RangeData is present. Every input item comes from EnumerateSegments, which requires
			// range data.
			foreach (var currentSegment in segment.SkipFirst())
			{
				if (previousSegment.RangeData.SingleValue != null && currentSegment.RangeData.SingleValue != null)
				{
					var first = previousSegment.RangeData.SingleValue.DataItem.Value.Value;
					var second = currentSegment.RangeData.SingleValue.DataItem.Value.Value;

					// Math.Sign returns 0 for zero, so a value of exactly 0 next to a non-zero
					// value also counts as a change. Example: first = 0 and second = 3 gives x =
					// 0, and the crossing lands on the previous nominal.
					if (Math.Sign(first) != Math.Sign(second))
					{
						// Intersects the x axis with the line through (0, first) whose direction
						// is (-1, first - second). This gives x = first / (first - second), the
						// fraction of the way at which the values cross zero. Example: first = 2
						// and second = -1 gives x = 2/3.
						if (MathHelper.IntersectionPoint_Line_Line(new Point(0, 0), new Vector(1, 0), new Point(0, first), new Vector(-1, first - second), out var resultPoint))
						{
							// Interpolates between the two nominal positions with that fraction.
							// Example: nominals at 0 and 3 along one axis with x = 2/3 give the
							// position 2.
							var position = previousSegment.Nominal + (float)resultPoint.X * (currentSegment.Nominal - previousSegment.Nominal);
                            // The inserted item has nominal, actual, minimum and maximum all at
                            // the crossing point, and no range data or limits. Tooltips, peaks and
                            // the tolerance band therefore skip it, while nominal and actual
                            // polylines and fills pass through it.
                            result.Add(new DataItem(position, position, position, position));
						}
					}
				}

                previousSegment = currentSegment;
                result.Add(currentSegment);
			}

			return result.ToArray();
		}

        /// <summary>
        /// Drops the leading items that lack tolerance usage for both extremes. It then yields one
        /// rectangle for each neighbouring pair in which both items have it. Example: for items
        /// A(yes), B(no), C(yes), D(yes), only C–D yields a rectangle. The results are produced
        /// lazily.
        /// </summary>
        private static IEnumerable<MinMaxRectangle> ToMinMaxSegmentWithIntersectionPoints(DataItem[] segment)
        {
            var histogramSegment = segment.SkipWhile(d => !d.HasMinMaxToleranceUsage).ToArray();
            if( histogramSegment.Length == 0 )
            {
                yield break;
            }

            var prev = histogramSegment[0];
            foreach( var point in histogramSegment.SkipFirst() )
            {
                if( prev.HasMinMaxToleranceUsage && point.HasMinMaxToleranceUsage )
                {
                    yield return new MinMaxRectangle( prev.Minimum.Value, (float)prev.RangeData.Minimum.DataItem.ToleranceUsage.Value,
                        point.Minimum.Value, (float)point.RangeData.Minimum.DataItem.ToleranceUsage.Value,
                        prev.Maximum.Value, (float)prev.RangeData.Maximum.DataItem.ToleranceUsage.Value,
                        point.Maximum.Value, (float)point.RangeData.Maximum.DataItem.ToleranceUsage.Value );
                }
                prev = point;
            }
        }

        /// <summary>
        /// Pairs each item with its successor, so n items give n - 1 pairs and a single item gives
        /// none. The run must not be empty.
        /// </summary>
        private IEnumerable<Tuple<DataItem,DataItem>> CreateDataItemGroups(DataItem[] segment)
        {
            var prev = segment[0];
            foreach (var value in segment.SkipFirst())
            {
                yield return Tuple.Create(prev, value);
                prev = value;
            }
        }

		/// <summary>
		/// Walks the characteristic points in order and collects those with a direction and range
		/// data into a run. A point without either closes the current run. Example: P1 and P2
		/// usable, P3 without a direction, P4 usable give the runs [P1, P2] and [P4]. Runs are
		/// never empty, and each is yielded lazily after crossing points are inserted.
		/// </summary>
		private IEnumerable<DataItem[]> EnumerateSegments()
		{
			var segment = new List<DataItem>();
			foreach (var point in PlotDataHelper.CharacteristicPoints)
			{
				var rangeData = ToRangeData(point.Key);
				if (point.Value.Direction.HasValue && rangeData != null)
				{
					segment.Add(new DataItem(point.Value, rangeData, _Visualization.ErrorScaling));
				}
				else if (segment.Count > 0)
				{
					yield return ToSegmentWithNominalIntersectionPoints(segment.ToArray());
					segment.Clear();
				}
			}

			if (segment.Count > 0)
			{
				yield return ToSegmentWithNominalIntersectionPoints(segment.ToArray());
			}
		}

		private CadPlotDataHelper.CadPointRangeData ToRangeData(PiWeb.Api.DataService.Rest.PathInformation path)
		{
			// For a path that is not in the map, TryGetValue leaves the result at null, and the
			// caller treats null as no range data.
			PlotDataHelper.CharacteristicToRangeDataMap.TryGetValue(path, out var result);
			return result;
		}

		/// <summary>
		/// The pen colour is used for the diffuse, specular and ambient terms alike. The pen width
		/// becomes the line width.
		/// </summary>
		private static Appearance CreateLineAppearance(PenStyle penStyle)
		{
			var penColor = penStyle.Color.ConvertToColor3();
			return AppearanceBuilder.Create()
				.SetDiffuseColor( penColor )
				.SetSpecularColor( penColor )
				.SetSpecularPower( 1 )
				.SetAmbientColor( penColor )
				.SetLineWidth( (float)penStyle.Width )
				.ToAppearance();
		}

		/// <summary>
		/// The opacity is scaled from 0..1 to a byte and truncated by the cast. Example: 0.5 gives
		/// 127, and 1 gives 255.
		/// </summary>
		private static Appearance CreateFillAppearance(BrushStyle brushStyle)
		{
			var penColor = brushStyle.FirstColor.ConvertToColor3();
			return AppearanceBuilder.Create()
				.SetDiffuseColor( penColor )
				.SetSpecularColor( penColor )
				.SetSpecularPower( 1 )
				.SetAmbientColor( penColor )
				.SetOpacity( (byte)(brushStyle.Opacity * 255) )
				.ToAppearance();
		}

		/// <summary>
		/// Traffic-light mode uses the point's status colour, and a null point falls back to the Ok
		/// colour. Otherwise the colour scale is read at the point's tolerance usage, with null
		/// treated as 0.
		/// </summary>
		public override Color GetColor(CadPlotDataHelper.CadPointDataItem point)
		{
			if (_Visualization.ColorMode == InteractiveSelritraImageColorMode.TrafficLight)
			{
				return point?.Status.GetColor() ?? PageStatus.PageStatusFlag.Ok.GetColor();
			}

			return _Visualization.ColorScale.GetWpfColor((float)(point?.TolUsage ?? 0));
		}

        /// <summary>
        /// Converts the WPF colour from GetColor into the scene colour type used for mesh vertices.
        /// </summary>
        private Color4 GetSimplexColor(CadPlotDataHelper.CadPointDataItem item)
        {
            var color = GetColor(item);

            return color.Convert();
        }

        /// <summary>
        /// Draws one top-most line group for the points. A pen equal to Colors.Transparent draws
        /// nothing, and so does a list with fewer than two distinct points.
        /// </summary>
        private StaticShapeGroup[] DrawPolyLine(IEnumerable<Position3> points, PenStyle pen)
        {
            if (pen.Color == Colors.Transparent)
            {
                return new StaticShapeGroup[0];
            }

            var lineBuilder = StaticShapeGroup.Create<LineResource>(_RenderDevice);
            DrawPolyLine(points, lineBuilder, CreateLineAppearance(pen));

            if( lineBuilder.CurrentShapeId == 0 )
            {
                return new StaticShapeGroup[0];
            }

            var result = lineBuilder.ToShapeGroup();
            result.IsTopMost = true;

            return new[] { result };
        }

		private static void DrawPolyLine(IEnumerable<Position3> points, IStaticShapeGroupBuilder<LineResource> lineBuilder, Appearance appearance)
		{
			// Distinct removes every repeated position, not only neighbouring ones, and keeps the
			// first occurrence. Example: [A, A] becomes [A], which is too short for a line, so
			// nothing is added.
			var uniquePoints = points.Distinct().ToArray();

			if (uniquePoints.Length <= 1)
			{
				return;
			}

			lineBuilder.NewShape(appearance);
			lineBuilder.Add(GeometryResourceBuilder.CreateLine(uniquePoints));
		}

		/// <summary>
		/// Indices 0,2,3 and 0,3,1 form the triangles (p1, p3, p4) and (p1, p4, p2). When called
		/// from DrawRange as (lower0, upper0, lower1, upper1), these two triangles cover the strip
		/// between two neighbouring pairs.
		/// </summary>
		private static void DrawRectangle(Position3 p1, Position3 p2, Position3 p3, Position3 p4, IStaticShapeGroupBuilder<MeshResource> meshBuilder, Appearance appearance)
		{
			meshBuilder.NewShape(appearance);
            meshBuilder.Add( GeometryResourceBuilder.CreateMesh(new[] { p1, p2, p3, p4}, new [] { 0, 2, 3, 0, 3, 1} ) );
        }

		/// <summary>
		/// Pairs lower and upper positions by index and fills each strip between neighbouring pairs
		/// with one brush. Unequal or empty lists give nothing. A single pair gives no strip, and
		/// so an empty result.
		/// </summary>
		private StaticShapeGroup[] DrawRange(Position3[] lower, Position3[] upper, BrushStyle brush)
		{
            if (lower.Length != upper.Length || lower.Length == 0)
            {
                return new StaticShapeGroup[0];
            }


            var meshBuilder = StaticShapeGroup.Create<MeshResource>(_RenderDevice);
            var appearance = CreateFillAppearance(brush);

            var tuples = lower.Zip( upper, (l, u) => new { Lower = l, Upper = u } ).ToArray();
            var prev = tuples[0];
            foreach (var value in tuples.SkipFirst())
            {
                DrawRectangle(prev.Lower, prev.Upper, value.Lower, value.Upper, meshBuilder, appearance);
                prev = value;
            }

            if( meshBuilder.CurrentShapeId == 0 )
            {
                return new StaticShapeGroup[0];
            }
            var result = meshBuilder.ToShapeGroup();
            result.IsTopMost = true;

            return new[] { result };
		}

        /// <summary>
        /// Same quad as the other DrawRectangle, but with one colour per corner and the indices
        /// 0,2,3 and 0,1,2. The shape has no appearance of its own.
        /// </summary>
        private static void DrawRectangle(Position3 p1, Position3 p2, Position3 p3, Position3 p4, Color4 c1, Color4 c2, Color4 c3, Color4 c4, IStaticShapeGroupBuilder<ColoredMeshResource> meshBuilder)
        {
            meshBuilder.NewShape();
            meshBuilder.Add(GeometryResourceBuilder.CreateMesh(new[] { p1, p2, p3, p4 }, new[] { c1, c2, c3, c4 }, new[] { 0, 2, 3, 0, 1, 2 }));
        }

		public override IEnumerable<SceneGroup> Build()
		{
            // The mode is chosen once for the whole plot. If any characteristic has more than one
            // value, every run is drawn as min-max.
            var isMinMax = PlotDataHelper.CharacteristicToRangeDataMap.Values.Any( v => v.Count > 1 );

            CreateCharacteristicTooltipList();

            var result = new List<SceneGroup>();
			foreach (var segment in EnumerateSegments())
			{
				// The order of the appends is the order of the groups in the result. The tolerance
				// band comes first, then the fill, peaks and polylines, and then the nominal and
				// limit lines.
				result.AddRange(DrawToleranceRange(segment));

                if( isMinMax )
                {
                    // Min-Max
                    CreateMinMaxRangeTooltipList( segment );

                    // Fill first, then peaks. Each helper checks the visualization settings itself
                    // and may add nothing.
                    result.AddRange( DrawMinMaxRange( segment ) );
                    result.AddRange( DrawMinMaxPeaks( segment ) );

					result.AddRange(DrawPolyLine(segment.Where(s => s.Mean.HasValue).Select(s => s.Mean.Value), _Visualization.MeanValuePen));
                    result.AddRange(DrawPolyLine(segment.Where(s => s.Minimum.HasValue).Select(s => s.Minimum.Value), _Visualization.ConnectionLinePen));
                    result.AddRange(DrawPolyLine(segment.Where(s => s.Maximum.HasValue).Select(s => s.Maximum.Value), _Visualization.ConnectionLinePen));
                }
                else
                {
                    // Simple measurement
                    CreateSimpleMeasurementTooltipList( segment );

                    result.AddRange(DrawSimpleRange( segment ));
                    result.AddRange(DrawSimplePeaks( segment ));

                    result.AddRange(DrawPolyLine(segment.Where(s => s.Actual.HasValue).Select(s => s.Actual.Value), _Visualization.ConnectionLinePen));
                }

                // The nominal line is drawn in both modes. It includes the inserted crossing
                // points, which lie on the straight line between neighbouring nominals.
                result.AddRange(DrawPolyLine(segment.Select(s => s.Nominal), _Visualization.NominalValuePen));

                if ( _Visualization.ShowRedRangeLimit )
                {
                    result.AddRange(DrawPolyLine(segment.Where(p => p.LowerTol.HasValue).Select(s => s.LowerTol.Value), _Visualization.RedRangeLimitPen));
                    result.AddRange(DrawPolyLine(segment.Where(p => p.UpperTol.HasValue).Select(s => s.UpperTol.Value), _Visualization.RedRangeLimitPen));

                    // Yellow limit lines are nested under the red check, so they appear only when
                    // red limits are shown as well.
                    if ( _Visualization.ShowYellowRangeLimit )
                    {
                        result.AddRange(DrawPolyLine(segment.Where(p => p.LowerWarn.HasValue).Select(s => s.LowerWarn.Value), _Visualization.YellowRangeLimitPen));
                        result.AddRange(DrawPolyLine(segment.Where(p => p.UpperWarn.HasValue).Select(s => s.UpperWarn.Value), _Visualization.YellowRangeLimitPen));
                    }
                }
			}

			return result.ToArray();
		}
		#endregion

        #region Fields

        /// <summary>
        /// Supplies every pen, brush, mode and colour scale that the drawing methods read.
        /// </summary>
        private readonly BandVisualization _Visualization;
        private readonly RenderDevice _RenderDevice;
        /// <summary>
        /// This dictionary may be null. Several tooltips can share one position key, for example
        /// the minimum, maximum and mean of a characteristic.
        /// </summary>
        private readonly MultiDictionary<Point3D, TooltipInformation> _Tooltips;

		#endregion

		#region Classes

		/// <summary>
		/// One point of a run, in scene coordinates. Every optional position is null when its
		/// source value is missing. Nominal is always set.
		/// </summary>
		private class DataItem
        {
			public Position3? Actual;
			public Position3? LowerTol;
			public Position3? LowerWarn;
			public Position3? Mean;
			public Position3? Maximum;
			public Position3? Minimum;
			public Position3 Nominal;
			public Position3? UpperTol;
			public Position3? UpperWarn;
			public CadPlotDataHelper.CadPointRangeData RangeData;

			/// <summary>
			/// Each position is the nominal position moved along the direction by the deviation
			/// times errorScaling. Example: position (10,0,0), direction (0,0,1), value 5.3,
			/// nominal 5.0 and scaling 10 give Actual (10,0,3). Limit values are multiplied as they
			/// are, while measured values first have rangeData.Nominal subtracted.
			/// </summary>
			public DataItem(PiWeb.UI.Controls.CadPoint point, CadPlotDataHelper.CadPointRangeData rangeData, double errorScaling)
			{
				RangeData = rangeData;
				Nominal = point.Position.Convert();

				if (rangeData != null)
				{
					// Without a direction, only Nominal is set.
					if (point.Direction.HasValue)
					{
						if (rangeData.RedRangeLimit.LowerTol.HasValue)
						{
							LowerTol = (point.Position + point.Direction.Value * rangeData.RedRangeLimit.LowerTol.Value * errorScaling).Convert();
						}

						if (rangeData.RedRangeLimit.UpperTol.HasValue)
						{
							UpperTol = (point.Position + point.Direction.Value * rangeData.RedRangeLimit.UpperTol.Value * errorScaling).Convert();
						}

						if (rangeData.YellowRangeLimit.LowerTol.HasValue)
						{
							LowerWarn = (point.Position + point.Direction.Value * rangeData.YellowRangeLimit.LowerTol.Value * errorScaling).Convert();
						}

						if (rangeData.YellowRangeLimit.UpperTol.HasValue)
						{
							UpperWarn = (point.Position + point.Direction.Value * rangeData.YellowRangeLimit.UpperTol.Value * errorScaling).Convert();
						}

						if (rangeData.MeanValue.HasValue)
						{
							Mean = (point.Position + point.Direction.Value * (rangeData.MeanValue.Value - rangeData.Nominal) * errorScaling).Convert();
						}

						if (rangeData.SingleValue?.DataItem?.Value != null)
						{
							Actual = (point.Position + point.Direction.Value * (rangeData.SingleValue.DataItem.Value.Value - rangeData.Nominal) * errorScaling).Convert();
						}

						if (rangeData.Minimum?.DataItem?.Value != null)
						{
							Minimum = (point.Position + point.Direction.Value * (rangeData.Minimum.DataItem.Value.Value - rangeData.Nominal) * errorScaling).Convert();
						}
						if (rangeData.Maximum?.DataItem?.Value != null)
						{
							Maximum = (point.Position + point.Direction.Value * (rangeData.Maximum.DataItem.Value.Value - rangeData.Nominal) * errorScaling).Convert();
						}
					}
				}
			}

            /// <summary>
            /// Builds an inserted crossing item. RangeData stays null, so HasRangeData and
            /// HasMinMaxToleranceUsage are false.
            /// </summary>
            public DataItem( Position3 nominal, Position3 actual, Position3 minimum, Position3 maximum )
            {
                Nominal = nominal;
                Actual = actual;
                Minimum = minimum;
                Maximum = maximum;
            }

            /// <summary>
            /// Requires tolerance usage on both extremes. Minimum and Maximum are read without a
            /// null check once RangeData exists.
            /// </summary>
            public bool HasMinMaxToleranceUsage => RangeData != null && RangeData.Minimum.TolUsage.HasValue && RangeData.Maximum.TolUsage.HasValue;

		    public bool HasRangeData => RangeData != null;
		}

        /// <summary>
        /// A quad between two neighbouring items. The "1" corners belong to the earlier item and
        /// the "2" corners to the later one. Each corner keeps its tolerance usage to set the
        /// texture coordinate.
        /// </summary>
        private class MinMaxRectangle
        {
            public readonly Position3 Minimum1Position;
            public readonly Position3 Minimum2Position;
            public readonly Position3 Maximum1Position;
            public readonly Position3 Maximum2Position;

            public readonly float Minimum1ToleranceUsage;
            public readonly float Minimum2ToleranceUsage;
            public readonly float Maximum1ToleranceUsage;
            public readonly float Maximum2ToleranceUsage;

            public MinMaxRectangle(Position3 minimum1Position, float minimum1ToleranceUsage, Position3 minimum2Position, float minimum2ToleranceUsage,
                Position3 maximum1Position, float maximum1ToleranceUsage, Position3 maximum2Position, float maximum2ToleranceUsage)
            {
                Minimum1Position = minimum1Position;
                Minimum2Position = minimum2Position;
                Maximum1Position = maximum1Position;
                Maximum2Position = maximum2Position;
                Minimum1ToleranceUsage = minimum1ToleranceUsage;
                Minimum2ToleranceUsage = minimum2ToleranceUsage;
                Maximum1ToleranceUsage = maximum1ToleranceUsage;
                Maximum2ToleranceUsage = maximum2ToleranceUsage;
            }
        }
        #endregion
	}

    #endregion
}
