/*
 * Registers a category of report system variables that expose defect data (positions, sizes,
 * tolerances, indices, segment data, properties, plot sizes and a count) by adding them to a
 * report when InitializeReport runs. Each variable is bound to a private getter, and every
 * context-level getter first resolves its defect list through GetDefects. GetDefects prefers a
 * single defect carried in the calling context's user data and otherwise asks the injected asset
 * provider for the element's defects. Most getters map each defect to one value and hand the array
 * to CreateReturnValue, which yields null for nothing, a bare value for one result and the array
 * otherwise. Actual positions and sizes are derived from voxel values through the plot's nominal
 * coordinate system when one is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    public class DefectVariables : IReportInitializer
    {
        /// <summary>
        /// Source of defect lists for report elements, queried by GetDefects whenever the calling
        /// context does not already carry a single defect.
        /// </summary>
        private readonly IRawDataAssetProvider<DefectItem> _DefectProvider;

        public DefectVariables(IRawDataAssetProvider<DefectItem> defectProvider)
        {
            // A null provider is rejected here because GetDefects dereferences the field without
            // any further check.
            _DefectProvider = defectProvider ?? throw new ArgumentNullException(nameof(defectProvider));
        }

        /// <summary>
        /// Builds a fresh collection of thirteen variables in one shared category with order 0. The
        /// wrapper type decides the extra argument: coordinate-style wrappers get getters taking an
        /// axis, key-style wrappers get getters taking a property key string, and plain wrappers
        /// get getters taking only the variable and context.
        /// </summary>
        private SystemVarCollection CreateVariables()
        {
            var collection = new SystemVarCollection();

            var category = new SystemVarCategory(
                nameof(Defect),
                ResourceHelper.Get<DefectVariables>("Var.DefectCategory"),
                0);

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "Defect.VoxelPosition",
                GetDefectVoxelPosition,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectPositionVoxel")));

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "Defect.ActualPosition",
                GetDefectActualPosition,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectPositionActual")));

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "Defect.VoxelSize",
                GetDefectVoxelSize,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectSizeVoxel")));

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "Defect.ActualSize",
                GetDefectActualSize,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectSizeActual")));

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "Defect.Tolerance",
                GetDefectTolerance,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectTolerance")));

            collection.Add(new DefectSystemVar<object>(
                "Defect.Index",
                GetDefectIndex,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectIndex")));

            collection.Add(new DefectSystemVar<object>(
                "Defect.SegmentName",
                GetDefectSegmentName,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectSegmentName")));

            collection.Add(new DefectSystemVar<object>(
                "Defect.SegmentType",
                GetDefectSegmentType,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectSegmentType")));

            collection.Add(new DefectSystemVarWithKey<object>(
                "Defect.Property",
                GetDefectProperty,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectProperty")));

            collection.Add(new DefectSystemVarWithKey<object>(
                "Defect.PropertyDescription",
                GetDefectPropertyDescription,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectPropertyDescription")));

            // The two DefectPlot variables report one value per distinct plot rather than one
            // value per defect.
            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "DefectPlot.ReferenceSize",
                GetDefectPlotSize,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectPlotSize")));

            collection.Add(new DefectSystemVarWithCoordinate<object>(
                "DefectPlot.VoxelSize",
                GetDefectPlotVoxelSize,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectPlotVoxelSize")));

            // The count is typed int? and, unlike the other variables, is not routed through
            // CreateReturnValue, so an element with no defects yields 0 rather than null.
            collection.Add(new DefectSystemVar<int?>(
                "DefectCount",
                GetDefectCount,
                category,
                ResourceHelper.Get<DefectVariables>("Var.DefectCount")));

            return collection;
        }

        /// <summary>
        /// Maps the script-facing axis index to Coordinate, and an omitted index (null) means X, so
        /// a coordinate variable called without an argument returns X values. Any other value, for
        /// example 3 or -1, throws with a localized message.
        /// </summary>
        private static Coordinate GetCoordinate(int? coordinate)
        {
            switch (coordinate)
            {
                case null:
                case 0:
                    return Coordinate.X;
                case 1:
                    return Coordinate.Y;
                case 2:
                    return Coordinate.Z;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        /// <summary>
        /// Looks up the key in each defect's property collection and keeps only non-null values.
        /// Defects whose lookup yields null, or whose property has a null Value, contribute
        /// nothing, so three defects where one lacks the key produce a two-element array.
        /// </summary>
        private object GetDefectProperty(SystemVar var, CallingContext context, [I18NDescription("Var.PropertyKey", typeof(DefectVariables))] string key)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Defect.Properties[key]?.Value).FilterNull().ToArray());
        }

        /// <summary>
        /// Same pipeline as GetDefectProperty but collects the Description, so the two variables
        /// can return different counts when some descriptions are null.
        /// </summary>
        private object GetDefectPropertyDescription(SystemVar var, CallingContext context, [I18NDescription("Var.PropertyKey", typeof(DefectVariables))] string key)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Defect.Properties[key]?.Description).FilterNull().ToArray());
        }

        /// <summary>
        /// There is no null filtering after the selector, so every resolved defect contributes one
        /// index entry.
        /// </summary>
        private object GetDefectIndex(SystemVar var, CallingContext context)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Defect.Index).ToArray());
        }

        /// <summary>
        /// Counts the resolved list directly. The result is null only when GetDefects finds no
        /// element, and a defect carried in the context counts as 1.
        /// </summary>
        private int? GetDefectCount(SystemVar var, CallingContext context)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return defects?.Count();
        }

        /// <summary>
        /// Reads one component of the raw position stored on the defect. GetDefectActualPosition
        /// also falls back to this when no nominal coordinate system exists.
        /// </summary>
        private static double GetDefectVoxelPosition(DefectItem defect, Coordinate coordinate)
        {
            var vector = defect.Defect.Position;

            switch (coordinate)
            {
                case Coordinate.X:
                    return vector.X;
                case Coordinate.Y:
                    return vector.Y;
                case Coordinate.Z:
                    return vector.Z;
                default:
                    // Reached only for a value outside the three named members.
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        /// <summary>
        /// Maps every resolved defect to the chosen component of its voxel position, keeping the
        /// provider's order and any duplicates.
        /// </summary>
        private object GetDefectVoxelPosition(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => GetDefectVoxelPosition(i, coordinate)).ToArray());
        }

        /// <summary>
        /// Index-based entry point that converts the nullable index and delegates, so an
        /// out-of-range index throws before any defect lookup happens.
        /// </summary>
        private object GetDefectVoxelPosition(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectVoxelPosition(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Collects one transformed position per defect through the single-defect overload below.
        /// </summary>
        private object GetDefectActualPosition(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => GetDefectActualPosition(i, coordinate)).Where(s => s.HasValue).ToArray());
        }

        private object GetDefectActualPosition(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectActualPosition(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Converts the stored position into the nominal coordinate system of the defect's plot.
        /// When the plot, its nominal data or the coordinate system is missing, the voxel value is
        /// returned unchanged.
        /// </summary>
        private double? GetDefectActualPosition(DefectItem defect, Coordinate coordinate)
        {
            var nominalCoordinateSystem = defect?.Plot?.Nominal?.CoordinateSystem;
            if (nominalCoordinateSystem == null)
            {
                return GetDefectVoxelPosition(defect, coordinate);
            }

            // Components are cast to float before the SimpleX types are built, so double precision
            // is lost from this point on.
            var position = new Position3(
                (float)defect.Defect.Position.X,
                (float)defect.Defect.Position.Y,
                (float)defect.Defect.Position.Z);

            var offset = new Vector3(
                (float)nominalCoordinateSystem.Origin.X,
                (float)nominalCoordinateSystem.Origin.Y,
                (float)nominalCoordinateSystem.Origin.Z);

            // The three axes are laid out as matrix columns, with the first row holding every
            // axis's X, and the matrix is inverted before use.
            var coordinateSystem = Matrix3.Invert(new Matrix3(
                (float)nominalCoordinateSystem.Axis1.X,
                (float)nominalCoordinateSystem.Axis2.X,
                (float)nominalCoordinateSystem.Axis3.X,
                (float)nominalCoordinateSystem.Axis1.Y,
                (float)nominalCoordinateSystem.Axis2.Y,
                (float)nominalCoordinateSystem.Axis3.Y,
                (float)nominalCoordinateSystem.Axis1.Z,
                (float)nominalCoordinateSystem.Axis2.Z,
                (float)nominalCoordinateSystem.Axis3.Z));

            // SimpleX combines the inverted axis matrix and the origin offset into one affine
            // transform applied to the position, and the requested component is then picked from
            // the result.
            var transformed = Zenlelio.DortaRa.SimpleX.Math.Affine(coordinateSystem, offset) * position;
            switch (coordinate)
            {
                case Coordinate.X:
                    return transformed.X;
                case Coordinate.Y:
                    return transformed.Y;
                case Coordinate.Z:
                    return transformed.Z;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        /// <summary>
        /// Reads one component of the raw size vector stored on the defect, which is also the
        /// fallback for GetDefectActualSize.
        /// </summary>
        private double GetDefectVoxelSize(DefectItem defect, Coordinate coordinate)
        {
            var vector = defect.Defect.Size;

            switch (coordinate)
            {
                case Coordinate.X:
                    return vector.X;
                case Coordinate.Y:
                    return vector.Y;
                case Coordinate.Z:
                    return vector.Z;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        /// <summary>
        /// Maps every resolved defect to the chosen voxel size component, with no filtering after
        /// the selector.
        /// </summary>
        private object GetDefectVoxelSize(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => GetDefectVoxelSize(i, coordinate)).ToArray());
        }

        private object GetDefectVoxelSize(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectVoxelSize(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Collects one scaled size per defect through the single-defect overload below.
        /// </summary>
        private object GetDefectActualSize(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => GetDefectActualSize(i, coordinate)).Where(s => s.HasValue).ToArray());
        }

        private object GetDefectActualSize(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectActualSize(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Derives an actual size by scaling each voxel size component by the inverse length of the
        /// nominal system's first axis; the other two axes are not consulted. Without a nominal
        /// coordinate system the voxel size is returned as is.
        /// </summary>
        private double? GetDefectActualSize(DefectItem defect, Coordinate coordinate)
        {
            var nominalCoordinateSystem = defect?.Plot?.Nominal?.CoordinateSystem;
            if (nominalCoordinateSystem == null)
            {
                return GetDefectVoxelSize(defect, coordinate);
            }

            var size = new Position3(
                (float)defect.Defect.Size.X,
                (float)defect.Defect.Size.Y,
                (float)defect.Defect.Size.Z);

            var axis1 = new Vector3(
                (float)nominalCoordinateSystem.Axis1.X,
                (float)nominalCoordinateSystem.Axis1.Y,
                (float)nominalCoordinateSystem.Axis1.Z);

            // Example: Axis1 = (2, 0, 0) gives a length of 2 and a factor of 0.5, so a voxel size
            // of (10, 4, 6) becomes (5, 2, 3). A zero-length Axis1 gives an infinite factor in
            // double arithmetic.
            var inverseLength = 1 / System.Math.Sqrt(Zenlelio.DortaRa.SimpleX.Math.Dot(axis1, axis1));
            switch (coordinate)
            {
                case Coordinate.X:
                    return size.X * inverseLength;
                case Coordinate.Y:
                    return size.Y * inverseLength;
                case Coordinate.Z:
                    return size.Z * inverseLength;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        private object GetDefectPlotSize(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectPlotSize(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Collects the plot of each defect, removes repeats as Distinct compares them, and reads
        /// one size component per plot. For example, four defects from one plot give a single
        /// value, which CreateReturnValue unwraps.
        /// </summary>
        private object GetDefectPlotSize(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Plot)
                .Distinct()
                .Select(p => GetDefectPlotSize(p, coordinate))
                .ToArray());
        }

        /// <summary>
        /// Reads one component of the vector returned by plot.GetSize().
        /// </summary>
        private static double GetDefectPlotSize(DefectPlot plot, Coordinate coordinate)
        {
            var size = plot.GetSize();
            switch (coordinate)
            {
                case Coordinate.X:
                    return size.X;
                case Coordinate.Y:
                    return size.Y;
                case Coordinate.Z:
                    return size.Z;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        private object GetDefectPlotVoxelSize(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectPlotVoxelSize(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Same per-plot pipeline as GetDefectPlotSize, but it reads GetVoxelSize instead.
        /// </summary>
        private object GetDefectPlotVoxelSize(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Plot)
                .Distinct()
                .Select(p => GetDefectPlotVoxelSize(p, coordinate))
                .ToArray());
        }

        private static double GetDefectPlotVoxelSize(DefectPlot plot, Coordinate coordinate)
        {
            var size = plot.GetVoxelSize();
            switch (coordinate)
            {
                case Coordinate.X:
                    return size.X;
                case Coordinate.Y:
                    return size.Y;
                case Coordinate.Z:
                    return size.Z;
                default:
                    throw new ArgumentOutOfRangeException(ResourceHelper.Format<DefectVariables>("Var.CoordinateIndexOutOfRange", coordinate));
            }
        }

        private object GetDefectTolerance(SystemVar var, CallingContext context, [I18NDescription("Var.Coordinate", typeof(DefectVariables))] int? coordinate)
        {
            return GetDefectTolerance(var, context, GetCoordinate(coordinate));
        }

        /// <summary>
        /// Tolerances that have no value for the requested axis are dropped. Asking for Z when
        /// every defect resolves to a linear tolerance therefore gives an empty array and, through
        /// CreateReturnValue, null.
        /// </summary>
        private object GetDefectTolerance(SystemVar var, CallingContext context, Coordinate coordinate)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => GetDefectTolerance(i, coordinate))
                .Where(t => t.HasValue)
                .Select(t => t.Value)
                .ToArray());
        }

        /// <summary>
        /// A defect's own tolerance wins when it exists and IsEmpty is false; otherwise the plot's
        /// tolerance is used. Each tolerance kind exposes its figures through the axis: linear maps
        /// X to Lower and Y to Upper, circular has only X for the radius, rectangle maps X to width
        /// and Y to height, and spatial maps X, Y and Z to its vector.
        /// </summary>
        private static double? GetDefectTolerance(DefectItem defect, Coordinate coordinate)
        {
            var tolerance = (defect?.Defect.Tolerance?.IsEmpty == false ? defect.Defect.Tolerance : null) ?? defect?.Plot.Tolerance;
            if (tolerance == null)
            {
                return null;
            }

            switch (tolerance.ToleranceType)
            {
                case ToleranceType.LinearTolerance:
                    switch (coordinate)
                    {
                        case Coordinate.X:
                            return tolerance.Lower;
                        case Coordinate.Y:
                            return tolerance.Upper;
                        default:
                            return null;
                    }
                case ToleranceType.CircularTolerance:
                    switch (coordinate)
                    {
                        case Coordinate.X:
                            return tolerance.CircularToleranceRadius;
                        default:
                            return null;
                    }
                case ToleranceType.RectangleTolerance:
                    switch (coordinate)
                    {
                        case Coordinate.X:
                            return tolerance.RectangleToleranceWidth;
                        case Coordinate.Y:
                            return tolerance.RectangleToleranceHeight;
                        default:
                            return null;
                    }
                case ToleranceType.SpatialTolerance:
                    // A spatial tolerance without its vector yields null for every axis.
                    if (tolerance.SpatialTolerance == null)
                    {
                        return null;
                    }

                    switch (coordinate)
                    {
                        case Coordinate.X:
                            return tolerance.SpatialTolerance.X;
                        case Coordinate.Y:
                            return tolerance.SpatialTolerance.Y;
                        case Coordinate.Z:
                            return tolerance.SpatialTolerance.Z;
                        default:
                            return null;
                    }
                // Unrecognized tolerance kinds yield no value instead of throwing, unlike the
                // coordinate switches elsewhere in the class.
                default:
                    return null;
            }

        }

        /// <summary>
        /// Returns one segment name per defect, in the provider's order, with duplicates kept.
        /// </summary>
        private object GetDefectSegmentName(SystemVar var, CallingContext context)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Defect.Segment.Name).ToArray());
        }

        /// <summary>
        /// Same as GetDefectSegmentName but reads SegmentType.
        /// </summary>
        private object GetDefectSegmentType(SystemVar var, CallingContext context)
        {
            var defects = GetDefects(context, var as IDefectSystemVar);
            return CreateReturnValue(defects?.FilterNull().Select(i => i.Defect.Segment.SegmentType).ToArray());
        }

        /// <summary>
        /// Resolves the defects a variable is evaluated over. A defect carried in
        /// DefectSystemVarUserData takes priority and is returned alone, so a per-defect context
        /// evaluates variables for just that defect. Otherwise the element is extracted from the
        /// context, and no element gives null, which every caller turns into a null result.
        /// </summary>
        private IEnumerable<DefectItem> GetDefects(CallingContext context, IDefectSystemVar variable)
        {
            var defect = (context?.UserData as DefectSystemVarUserData)?.Defect;
            if (defect != null)
            {
                return new[] { defect };
            }

            var element = CallingContextHelper.ExtractElement(context);
            if (element == null)
            {
                return null;
            }

            // An element that consumes defects itself is asked for its own list; otherwise the
            // variable supplies the consumer. In that case a non-null variable that does not
            // implement IRawDataAssetConsumer<DefectItem> makes the cast throw.
            if (element is IRawDataAssetConsumer<DefectItem>)
            {
                return _DefectProvider.GetAssetList(element);
            }

            return _DefectProvider.GetAssetList(element, (IRawDataAssetConsumer<DefectItem>)variable);
        }

        /// <summary>
        /// Normalizes results for expressions: null or empty input gives null, a collection for
        /// which IsSingle holds gives its first element unwrapped, and anything else is returned as
        /// the collection. For example, [2.5] gives 2.5 and [1.0, 3.0] gives the array.
        /// </summary>
        [CanBeNull]
        private static object CreateReturnValue<T>(IReadOnlyCollection<T> values)
        {
            if (values == null || !values.Any())
            {
                return null;
            }

            return values.IsSingle() ? values.First() : values;
        }

        /// <summary>
        /// Each call builds a new variable collection and adds it to the report's system
        /// information, which makes the variables available in that report.
        /// </summary>
        public void InitializeReport(Report report)
        {
            var variables = CreateVariables();

            report.SystemInformation.Add(variables);
        }

        /// <summary>
        /// The member values match the script indices that GetCoordinate accepts.
        /// </summary>
        private enum Coordinate
        {
            X = 0,

            Y = 1,

            Z = 2
        }
    }
}
