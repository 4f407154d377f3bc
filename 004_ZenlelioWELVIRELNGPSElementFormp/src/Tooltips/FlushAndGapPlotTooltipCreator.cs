/*
 * Builds the tooltip title and lines for one point of a flush-and-gap form plot. The constructor
 * stores a nested map from segment type to point role to point, along with nominal and actual
 * flush and gap values. CreateTitle and CreateTooltipCollection each search that map for the
 * current Point to find its segment and role. The segment gives a reference or measure profile
 * name. The role gives a point name and, for flush or gap points, a measured value taken from the
 * nominal or actual pair depending on the segment. The remaining per-point lines come from the
 * base class for segment points, or from position, direction and status for other points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using FormPlotPoint = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapPoint;
using SegmentTypes = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.SegmentTypes;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips {
    public class FlushAndGapPlotTooltipCreator : FormPlotBaseTooltipCreator<Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapPlot, FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> {
        /// <summary>
        /// The outer key is the segment type, the inner key is the point's role, and the value is
        /// the point itself. Lookups search by value, so a point stored under several segments
        /// resolves to the first one in enumeration order.
        /// </summary>
        private readonly Dictionary<SegmentTypes, Dictionary<FlushGapPointType, DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry>>> _SegmentFlushGapPointDict;
        private readonly double _NominalFlushValue;
        private readonly double _NominalGapValue;
        private readonly double _ActualFlushValue;
        private readonly double _ActualGapValue;

        public FlushAndGapPlotTooltipCreator(FlushAndGapPlotElement element, DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> point, ValueRepresentationFormatter deviationValueFormatter , Dictionary<SegmentTypes, Dictionary<FlushGapPointType, DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry>>> segmentFlushGapPointDict , double nominalFlushValue, double nominalGapValue, double actualFlushValue, double actualGapValue) : base(element, point, deviationValueFormatter) {
            _SegmentFlushGapPointDict = segmentFlushGapPointDict;
            _NominalFlushValue = nominalFlushValue;
            _NominalGapValue = nominalGapValue;
            _ActualFlushValue = actualFlushValue;
            _ActualGapValue = actualGapValue;
        }

        /// <summary>
        /// Returns null for every point, as do the fallback and tolerance overrides below, so this
        /// creator supplies no delta, fallback or tolerance entry.
        /// </summary>
        protected override ITooltipEntry CreateDelta(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            return null;
        }

        protected override ITooltipEntry CreateFallback(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            return null;
        }

        protected override ITooltipEntry CreateTolerances(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            return null;
        }

        protected override ITooltipEntry CreatePosition(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            return FormPlotTooltipFactory.CreatePositionGroup<FlushAndGapPlotElement>(value.Position);
        }

        protected override ITooltipEntry CreateDirection(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            return FormPlotTooltipFactory.CreateDirectionGroup<FlushAndGapPlotElement>(value.Direction);
        }

        /// <summary>
        /// Lines are added in a fixed order: point type and measured value (only when Point is
        /// found in the map), then profile type, then the per-point lines.
        /// </summary>
        public override TooltipCollection CreateTooltipCollection() {
            var tooltipCollection = new TooltipCollection();

            // Yields null when no inner map holds Point.
            var flushGapPointDictOfSegment = _SegmentFlushGapPointDict.Values.FirstOrDefault(v => v.ContainsValue(Point));
            // When no segment holds Point, the default KeyValuePair is returned, so Key is
            // default(SegmentTypes), and that value still reaches GetProfileNameFromSegmentType
            // below.
            var segmentType = _SegmentFlushGapPointDict.FirstOrDefault(k => k.Value.ContainsValue(Point)).Key;

            if (flushGapPointDictOfSegment != null && flushGapPointDictOfSegment.IsEmpty() == false) {
                // Takes the first role whose stored point equals Point.
                var flushGapPointType = flushGapPointDictOfSegment.FirstOrDefault(x => x.Value == Point).Key;
                var translatedPointType = GetNameFromPointType(flushGapPointType);

                tooltipCollection.Add(new TooltipLine("PointType", ResourceHelper.Get<FlushAndGapPlotElement>("TypeOfFlushGapPoint"),
                    new LiteralTooltipValue(translatedPointType)));
                // Inlet and outlet points get a type line but no measured value.
                if (flushGapPointType == FlushGapPointType.Flush || flushGapPointType == FlushGapPointType.Gap) {
                    // For example, a Flush point under ReferenceMasterPlaneA shows
                    // _NominalFlushValue, and a Gap point under GapReferenceOfMeasureProfile shows
                    // _ActualGapValue.
                    var value = GetFlushOrGapValue(flushGapPointType, segmentType);
                    tooltipCollection.Add(new TooltipLine("MeasuredValue", ResourceHelper.Get<FlushAndGapPlotElement>("MeasuredValue"),
                        new NumericTooltipValue(value, FormPlotTooltipFactory.CreateFormatterForLengthValue(true))));
                }
            }

            // The profile line is added whether or not Point was found in a segment's inner map.
            var translatedProfileType = GetProfileNameFromSegmentType(segmentType);
            tooltipCollection.Add(new TooltipLine("ProfileType", ResourceHelper.Get<FlushAndGapPlotElement>("TypeOfProfile"),
                new LiteralTooltipValue(translatedProfileType)));
            // Calls the overload below, not this method, so there is no recursion.
            var tooltips = CreateTooltipCollection(Point);
            tooltipCollection.AddRange(tooltips);

            return tooltipCollection;
        }

        /// <summary>
        /// Repeats the same map search as CreateTooltipCollection. The title combines the point
        /// name and profile name through the "Title" format resource, in that argument order.
        /// </summary>
        public override TooltipLine CreateTitle() {
            var pointElementType =
                _SegmentFlushGapPointDict.Values.FirstOrDefault(v => v.ContainsValue(Point));
            var segmentType =
                _SegmentFlushGapPointDict.FirstOrDefault(k => k.Value.ContainsValue(Point)).Key;
            // Runs before the found-check, so the base-title path below still passes through this
            // segment lookup.
            var translatedProfileType = GetProfileNameFromSegmentType(segmentType);

            if (pointElementType != null && pointElementType.IsEmpty() == false) {
                var pointType = pointElementType.FirstOrDefault(x => x.Value == Point).Key;
                var translatedPointType = GetNameFromPointType(pointType);
                return new TooltipLine("Title",
                    new LiteralTooltipValue(ResourceHelper.Format<FlushAndGapPlotElement>("Title", translatedPointType, translatedProfileType)));
            }

            // Reached only when Point sits in no segment's inner map.
            return base.CreateTitle();
        }

        /// <summary>
        /// Has three outcomes: an empty collection when the point has no value, the base class
        /// lines when the point belongs to a segment, and otherwise position, direction and status
        /// built here.
        /// </summary>
        protected override TooltipCollection CreateTooltipCollection(DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry> value) {
            var point = value.Value;
            if (point == null) {
                return new TooltipCollection();
            }

            // this is a segment point (like a normal measured point)
            if (point.Segment != null) {
                return base.CreateTooltipCollection(value);
            }

            var list = new TooltipCollection();
            // Uses the CreatePosition and CreateDirection overrides above, which build their
            // groups from the point's Position and Direction.
            list.AddIfNotNull(CreatePosition(value));
            list.AddIfNotNull(CreateDirection(value));
            // The status line is built with FormplotBase as its type argument rather than
            // FlushAndGapPlotElement.
            list.Add(FormPlotTooltipFactory.CreateStatusLine<FormplotBase>(point));

            return list;
        }

        /// <summary>
        /// Covers exactly the four roles Inlet, Outlet, Flush and Gap; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetNameFromPointType(FlushGapPointType pointType) {
            switch (pointType) {
                case FlushGapPointType.Inlet:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("InletPoint");
                case FlushGapPointType.Outlet:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("OutletPoint");
                case FlushGapPointType.Flush:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("FlushPoint");
                case FlushGapPointType.Gap:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("GapPoint");
                default:
                    throw new ArgumentOutOfRangeException(nameof(pointType), pointType, null);
            }
        }

        /// <summary>
        /// Groups the four segment types in pairs: ReferenceMasterPlaneA and
        /// GapReferenceOfReferenceProfile name the reference profile, while
        /// GapReferenceOfMeasureProfile and MeasureMasterPlaneB name the measure profile. Any other
        /// segment type throws.
        /// </summary>
        private static string GetProfileNameFromSegmentType(SegmentTypes segmentType) {
            switch (segmentType) {
                case SegmentTypes.ReferenceMasterPlaneA:
                case SegmentTypes.GapReferenceOfReferenceProfile:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("ReferenceProfile");
                case SegmentTypes.GapReferenceOfMeasureProfile:
                case SegmentTypes.MeasureMasterPlaneB:
                    return ResourceHelper.Get<FlushAndGapPlotElement>("MeasureProfile");
                default:
                    throw new ArgumentOutOfRangeException(nameof(segmentType), segmentType, null);
            }
        }

        /// <summary>
        /// The only caller invokes this just for Flush or Gap, so the zero branch is not reached
        /// from CreateTooltipCollection.
        /// </summary>
        private double GetFlushOrGapValue(FlushGapPointType pointType, SegmentTypes segmentType) {
            switch (pointType) {
                case FlushGapPointType.Flush:
                    return GetFlushValueBySegmentType(segmentType);
                case FlushGapPointType.Gap:
                    return GetGapValueBySegmentType(segmentType);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Both master-plane segments return the nominal flush value, and both gap-reference
        /// segments return the actual one; any other segment type gives 0.
        /// </summary>
        private double GetFlushValueBySegmentType(SegmentTypes segmentType) {
            switch (segmentType) {
                case SegmentTypes.ReferenceMasterPlaneA:
                case SegmentTypes.MeasureMasterPlaneB:
                    return _NominalFlushValue;
                case SegmentTypes.GapReferenceOfReferenceProfile:
                case SegmentTypes.GapReferenceOfMeasureProfile:
                    return _ActualFlushValue;
            }

            return 0;
        }

        /// <summary>
        /// Mirrors GetFlushValueBySegmentType for gap: master planes return nominal, gap references
        /// return actual, and any other segment type gives 0.
        /// </summary>
        private double GetGapValueBySegmentType(SegmentTypes segmentType) {
            switch (segmentType) {
                case SegmentTypes.ReferenceMasterPlaneA:
                case SegmentTypes.MeasureMasterPlaneB:
                    return _NominalGapValue;
                case SegmentTypes.GapReferenceOfReferenceProfile:
                case SegmentTypes.GapReferenceOfMeasureProfile:
                    return _ActualGapValue;
            }

            return 0;
        }
    }

    /// <summary>
    /// Holds the four flush and gap values and the segment-to-role-to-point map, matching the
    /// constructor's last five parameters; it has no behavior of its own.
    /// </summary>
    struct FlushAndGapPlotTooltipData {
        public double NominalFlushValue { get; set; }

        public double NominalGapValue { get; set; }

        public double ActualFlushValue { get; set; }

        public double ActualGapValue { get; set; }

        public Dictionary<SegmentTypes, Dictionary<FlushGapPointType, DirPoint<FormPlotPoint, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.FlushGapGeometry>>> SegmentFlushGapPointDict { get; set; }
    }
}
