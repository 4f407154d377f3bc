/*
 * Builds hover tooltips for a point on a fillet form plot. The constructor takes a map from
 * segment type to the inlet, outlet and center points of that segment, along with a nominal and an
 * actual radius. CreateTitle and CreateTooltipCollection each search that map for the hovered
 * Point to find its segment and point type. Those two values choose the localized title, the
 * point-type and profile lines, and, for center points only, the radius line. The per-point
 * entries from the protected CreateTooltipCollection overload are then appended after them.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public class FilletPlotTooltipCreator : FormPlotBaseTooltipCreator<FilletPlot, FilletPoint, FilletGeometry>
    {
        #region Fields

        /// <summary>
        /// Searched by value to find which segment and point type the hovered point belongs to;
        /// each inner dictionary holds at most one point per FilletPointType.
        /// </summary>
        private readonly Dictionary<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> _SegmentFilletPointDict;
        /// <summary>
        /// Radius shown for a center point of the nominal segment; _ActualRadiusValue is shown for
        /// the actual segment.
        /// </summary>
        private readonly double _NominalRadiusValue;
        private readonly double _ActualRadiusValue;

        #endregion

        public FilletPlotTooltipCreator(GenericFormplotBase<FilletPlot, FilletPoint, FilletGeometry> element,
            DirPoint<FilletPoint, FilletGeometry> point, ValueRepresentationFormatter deviationValueFormatter,
            Dictionary<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> filletPointDict,
            double nominalRadiusValue, double actualRadiusValue)
                : base(element, point, deviationValueFormatter)
        {
            this._SegmentFilletPointDict = filletPointDict;
            this._NominalRadiusValue = nominalRadiusValue;
            this._ActualRadiusValue = actualRadiusValue;
        }


        /// <summary>
        /// Returning null gives no delta entry, as the fallback and tolerance overrides below do
        /// for their entries.
        /// </summary>
        protected override ITooltipEntry CreateDelta(DirPoint<FilletPoint, FilletGeometry> value)
        {
            return null;
        }

        protected override ITooltipEntry CreateFallback(DirPoint<FilletPoint, FilletGeometry> value)
        {
            return null;
        }

        protected override ITooltipEntry CreateTolerances(DirPoint<FilletPoint, FilletGeometry> value)
        {
            return null;
        }

        protected override ITooltipEntry CreatePosition(DirPoint<FilletPoint, FilletGeometry> value)
        {
            return FormPlotTooltipFactory.CreatePositionGroup<FilletPlotElement>(value.Position);
        }

        protected override ITooltipEntry CreateDirection(DirPoint<FilletPoint, FilletGeometry> value)
        {
            return FormPlotTooltipFactory.CreateDirectionGroup<FilletPlotElement>(value.Direction);
        }

        public override TooltipCollection CreateTooltipCollection()
        {
            var entries = new TooltipCollection();
            // Finds the inner dictionary that holds the hovered point; it is null when no segment
            // holds it, and then the point-type and radius lines are skipped.
            var filletPoints = _SegmentFilletPointDict.Values.FirstOrDefault(v => v.ContainsValue(Point));
            // Same search, but it returns the segment key; with no match FirstOrDefault yields a
            // default pair, so the key is the enum's default value.
            var segment = _SegmentFilletPointDict.FirstOrDefault(k => k.Value.ContainsValue(Point)).Key;

            if (filletPoints != null && !filletPoints.IsEmpty())
            {
                // Reverse lookup from point to type; for example, the center point of the actual
                // segment yields FilletPointType.Center.
                var pointType = filletPoints.FirstOrDefault(x => x.Value == Point).Key;
                var name = GetNameFromPointType(pointType);

                entries.Add(new TooltipLine("PointType", ResourceHelper.Get<FilletPlotElement>("TypeOfFilletPoint"),
                    new LiteralTooltipValue(name)));

                // Only center points get a radius line, and GetRadiusValueBySegmentType picks the
                // nominal or actual value by segment.
                if (pointType == FilletPointType.Center)
                {
                    var radiusValue = GetRadiusValue(pointType, segment);

                    entries.Add(new TooltipLine("MeasuredValue", ResourceHelper.Get<FilletPlotElement>("Radius"),
                        new NumericTooltipValue(radiusValue,
                            FormPlotTooltipFactory.CreateFormatterForLengthValue(true))));
                }
            }

            // The profile line is added whether or not the point was found in the map.
            var profile = GetProfileNameFromSegmentType(segment);

            entries.Add(new TooltipLine("ProfileType", ResourceHelper.Get<FilletPlotElement>("TypeOfProfile"),
                new LiteralTooltipValue(profile)));


            // Appends the position, direction and status entries, or the base entries, from the
            // protected overload below.
            var filletPointTooltips = CreateTooltipCollection(Point);

            entries.AddRange(filletPointTooltips);

            return entries;
        }

        public override TooltipLine CreateTitle()
        {
            // Uses the same two lookups as CreateTooltipCollection; the title is formatted from
            // the point name and the profile name, for example the inlet point of the nominal
            // profile.
            var filletPoints = _SegmentFilletPointDict.Values.FirstOrDefault(v => v.ContainsValue(Point));
            var profile = GetProfileNameFromSegmentType(_SegmentFilletPointDict.FirstOrDefault(k => k.Value.ContainsValue(Point)).Key);

            if (filletPoints != null && !filletPoints.IsEmpty())
            {
                var pointType = filletPoints.FirstOrDefault(x => x.Value == Point).Key;
                var name = GetNameFromPointType(pointType);


                return new TooltipLine("Title",
                    new LiteralTooltipValue(ResourceHelper.Format<FilletPlotElement>("Title", name, profile)));
            }

            // Falls back to the base title when no segment holds the hovered point.
            return base.CreateTitle();
        }

        protected override TooltipCollection CreateTooltipCollection(DirPoint<FilletPoint, FilletGeometry> value)
        {
            // A point without a value yields an empty collection.
            if (value.Value == null)
            {
                return new TooltipCollection();
            }

            // Points that belong to a segment use the base entries; the rest get only position,
            // direction and status.
            if (value.Value.Segment != null)
            {
                return base.CreateTooltipCollection(value);
            }

            var result = new TooltipCollection();

            result.AddIfNotNull(CreatePosition(value));
            result.AddIfNotNull(CreateDirection(value));
            result.Add(FormPlotTooltipFactory.CreateStatusLine<FormplotBase>(value.Value));
            return result;
        }

        #region Private Helper

        private static string GetNameFromPointType(FilletPointType pointType)
        {
            switch (pointType)
            {
                case FilletPointType.Inlet:
                    return ResourceHelper.Get<FilletPlotElement>("InletPoint");
                case FilletPointType.Outlet:
                    return ResourceHelper.Get<FilletPlotElement>("OutletPoint");
                case FilletPointType.Center:
                    return ResourceHelper.Get<FilletPlotElement>("CenterPoint");
                default:
                    // Unknown point types throw instead of producing an empty name.
                    throw new ArgumentOutOfRangeException(nameof(pointType), pointType, null);
            }
        }

        private static string GetProfileNameFromSegmentType(SegmentTypes segmentType)
        {
            switch (segmentType)
            {
                case SegmentTypes.Nominal:
                    return ResourceHelper.Get<FilletPlotElement>("NominalProfile");
                case SegmentTypes.Actual:
                    return ResourceHelper.Get<FilletPlotElement>("ActualProfile");
                default:
                    // Unknown segment types throw as well, so a caller must pass Nominal or
                    // Actual.
                    throw new ArgumentOutOfRangeException(nameof(segmentType), segmentType, null);
            }
        }

        /// <summary>
        /// Returns 0 for inlet and outlet points, and for segment types other than nominal and
        /// actual.
        /// </summary>
        private double GetRadiusValue(FilletPointType pointType, SegmentTypes segmentType)
        {
            if (pointType == FilletPointType.Center)
            {
                return GetRadiusValueBySegmentType(segmentType);
            }

            return 0;
        }

        private double GetRadiusValueBySegmentType(SegmentTypes segmentType)
        {
            switch (segmentType)
            {
                case SegmentTypes.Nominal:
                    return _NominalRadiusValue;
                case SegmentTypes.Actual:
                    return _ActualRadiusValue;
                default:
                    return 0;
            }
        }
        #endregion
    }
}
