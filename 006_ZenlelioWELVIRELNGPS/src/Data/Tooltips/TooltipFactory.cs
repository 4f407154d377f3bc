namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
    using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using Zenlelio.WELVIREL.NGPS.Data.Tooltips.ViewModels.Extensions;
    using System;
	using System.Collections.Generic;
    using System.Linq;
	using System.Windows.Media.Media3D;

	/// <summary>
    /// Provides factory methods to create tooltips in a standardized format.
    /// </summary>
    public static class TooltipFactory
	{
		#region Constants

		/// <summary>
		/// Line keys identify the kind of tooltip line; several also double as resource names for
		/// the matching labels below.
		/// </summary>
		public const string CommentLine = "Comment";
		public const string FixedSpacingLine = "Space";
		public const string MeasurementLine = "Measurement";
		public const string MeasurementValuesCountLine = "MeasurementValuesCount";
		public const string BundleDescriptionLine = "BundleDescription";
		public const string ActualValueLine = "ActualValue";
		public const string NominalValueLine = "NominalValue";

		public const string AverageValueLine = "Average";
		public const string MedianValueLine = "Median";
		public const string MaximumValueLine = "Maximum";
		public const string MinimumValueLine = "Minimum";
		public const string RangeValueLine = "Range";

		public const string CadPositionLine = "CadPosition";
		public const string CadDirectionLine = "CadDirection";

		public const string CharacteristicsTitle = "CharacteristicsTitle";
		public const string CadTooltipName = "CadTooltipName";

		#endregion

		#region Fields

		public static readonly string ActualValueLabel = ResourceHelper.Get(typeof(TooltipFactory), ActualValueLine);
		public static readonly string NominalValueLabel = ResourceHelper.Get(typeof(TooltipFactory), NominalValueLine);
		public static readonly string AverageValueLabel = ResourceHelper.Get(typeof(TooltipFactory), AverageValueLine);
		public static readonly string MedianValueLabel = ResourceHelper.Get(typeof(TooltipFactory), MedianValueLine);
		public static readonly string MinimumValueLabel = ResourceHelper.Get(typeof(TooltipFactory), MinimumValueLine);
		public static readonly string MaximumValueLabel = ResourceHelper.Get(typeof(TooltipFactory), MaximumValueLine);
		public static readonly string RangeValueLabel = ResourceHelper.Get(typeof(TooltipFactory), RangeValueLine);
		/// <summary>
		/// This label uses a resource name that differs from its line key constant, unlike the
		/// other labels here.
		/// </summary>
		public static readonly string MeasurementValuesCountLabel = ResourceHelper.Get(typeof(TooltipFactory), "MeasurementValuesCountInfoText");
		public static readonly string CommentLabel = ResourceHelper.Get(typeof(TooltipFactory), CommentLine);
		/// <summary>
		/// CAD labels come from the resources of SELRITRA rather than this class.
		/// </summary>
		public static readonly string CadPositionLabel = ResourceHelper.Get<SELRITRA>("CadPosition_InfoText");
		public static readonly string CadDirectionLabel = ResourceHelper.Get<SELRITRA>("CadDirection_InfoText");
		/// <summary>
		/// Upper limit of entities listed by name in a title and for which a page reference
		/// extension is created.
		/// </summary>
		public const int MaxEntitiesCount = 3;

		#endregion

		#region Functions

		/// <summary>
		/// Builds a key from the type's full name, adding ".identifier" only when the identifier
		/// has visible text, e.g. type A.B with "X" gives "A.B.X", and with a blank identifier just
		/// "A.B".
		/// </summary>
		public static string CreateKey(Type type, string identifier)
		{
			var key = type.FullName;
			if (!string.IsNullOrWhiteSpace(identifier))
			{
				key += "." + identifier;
			}

			return key;
		}

		/// <summary>
		/// Create a tooltips line from the given values.
		/// Dynamically sets the key and label for the tooltip.
		/// </summary>
		public static TooltipLine CreateLine<T>(this IEnumerable<ITooltipValue> values, string identifier, string separator, int maxDisplayEntries = 0)
		{
			// The label is looked up in the resources of T under the same identifier used for the
			// key, so resource names must match the identifiers.
			return CreateLine(values, CreateKey(typeof(T), identifier), ResourceHelper.Get(typeof(T), identifier), separator, maxDisplayEntries);
		}

		/// <summary>
		/// Create a tooltips line from the given values.
		/// Dynamically sets the key for the tooltip.
		/// </summary>
		public static TooltipLine CreateLine<T>(this IEnumerable<ITooltipValue> values, string identifier, string label, string separator, int maxDisplayEntries = 0)
		{
			return CreateLine(values, CreateKey(typeof(T), identifier), label, separator, maxDisplayEntries);
		}

		/// <summary>
		/// Create a tooltips line from the given values.
		/// </summary>
		public static TooltipLine CreateLine(this IEnumerable<ITooltipValue> values, string key, string separator, int maxDisplayEntries = 0)
		{
			return new TooltipLine(key, values) { Separator = separator, MaxDisplayEntries = maxDisplayEntries };
		}

		/// <summary>
		/// Create a tooltips line from the given values.
		/// </summary>
		public static TooltipLine CreateLine(this IEnumerable<ITooltipValue> values, string key, string label, string separator, int maxDisplayEntries = 0)
		{
			return new TooltipLine(key, label, values) { Separator = separator, MaxDisplayEntries = maxDisplayEntries };
		}

		/// <summary>
		/// Create a tooltips line for the given tooltip value.
		/// </summary>
		public static TooltipLine CreateLine<T>(this ITooltipValue value, string identifier)
		{
			return CreateLine(value, CreateKey(typeof(T), identifier), ResourceHelper.Get(typeof(T), identifier));
		}

		/// <summary>
		/// Create a tooltips line for the given tooltip value.
		/// </summary>
		public static TooltipLine CreateLine<T>(this ITooltipValue value, string identifier, string label)
		{
			return CreateLine(value, CreateKey(typeof(T), identifier), label);
		}

		/// <summary>
		/// Create a tooltips line for the given tooltip value.
		/// </summary>
		public static TooltipLine CreateLine(this ITooltipValue value, string key)
		{
			return new TooltipLine(key, value);
		}

		/// <summary>
		/// Create a tooltips line for the given tooltip value.
		/// </summary>
		public static TooltipLine CreateLine(this ITooltipValue value, string key, string label)
		{
			return new TooltipLine(key, label, value);
		}

		/// <summary>
		/// Create a tooltips group containing the given line.
		/// </summary>
		public static TooltipGroup CreateGroup(this TooltipLine line)
		{
			// Keeps the line's own collapsibility, so the group key equals the line key.
			return CreateGroup(line, line.IsCollapsible);
		}

		/// <summary>
		/// Create a tooltips group containing the given line.
		/// </summary>
		public static TooltipGroup CreateGroup(this TooltipLine line, bool isCollapsible)
		{
			// A distinct key is used when the requested collapsibility differs from the line's
			// own, so the group does not share the line's key while behaving differently; "_" is
			// prefixed to keep them apart.
			var group = CreateGroup(new[] { line }, line.IsCollapsible == isCollapsible ? line.Key : "_" + line.Key);
			group.IsCollapsible = isCollapsible;
			return group;
		}

		/// <summary>
		/// Create a tooltips group from the given lines.
		/// Dynamically sets the key and label for the tooltip.
		/// </summary>
		public static TooltipGroup CreateGroup<T>(this IEnumerable<TooltipLine> lines, string identifier, int maxDisplayEntries = 0)
		{
			return CreateGroup(lines, CreateKey(typeof(T), identifier), ResourceHelper.Get(typeof(T), identifier), maxDisplayEntries);
		}

		/// <summary>
		/// Create a tooltips group from the given lines.
		/// Dynamically sets the key for the tooltip.
		/// </summary>
		public static TooltipGroup CreateGroup<T>(this IEnumerable<TooltipLine> lines, string identifier, string label, int maxDisplayEntries = 0)
		{
			return CreateGroup(lines, CreateKey(typeof(T), identifier), label, maxDisplayEntries);
		}

		/// <summary>
		/// Create a tooltips group from the given lines.
		/// </summary>
		public static TooltipGroup CreateGroup(this IEnumerable<TooltipLine> lines, string key, int maxDisplayEntries = 0)
		{
			return new TooltipGroup(key, lines) { MaxDisplayEntries = maxDisplayEntries };
		}

		/// <summary>
		/// Create a tooltips group from the given lines.
		/// </summary>
		public static TooltipGroup CreateGroup(this IEnumerable<TooltipLine> lines, string key, string label, int maxDisplayEntries = 0)
		{
			return new TooltipGroup(key, label, lines) { MaxDisplayEntries = maxDisplayEntries };
		}

		/// <summary>
		/// Create not collapsible tooltip line for fixed spacing.
		/// </summary>
		public static TooltipLine CreateFixedSpacingLine()
		{
			// Fixed spacing must stay visible, so it is never collapsible, whatever the collapsing
			// of other lines.
			return new TooltipLine(FixedSpacingLine) { IsCollapsible = false };
		}

		/// <summary>
		/// Create the tooltip line for actual value.
		/// </summary>
		/// <param name="value">Actual value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="unit">Unit</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Actual value line</returns>
		public static TooltipLine CreateActualValueLine(double? value, int? decimals, string unit, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			// The actual value default formatter appends both unit and decimals, unlike the
			// nominal default, which appends only the unit.
			var tooltipValue = new NumericTooltipValue(value, decimals, unit, valueFormatter ?? new ExtendedNumericTooltipValueFormatter { AppendUnit = true, AppendDecimals = true });
			return CreateActualValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for actual value.
		/// </summary>
		public static TooltipLine CreateActualValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(ActualValueLine, ActualValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for nominal value.
		/// </summary>
		/// <param name="value">Nominal value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="unit">Unit</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Nominal value line</returns>
		public static TooltipLine CreateNominalValueLine(double? value, int? decimals, string unit, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new NumericTooltipValue(value, decimals, unit, valueFormatter ?? new ExtendedNumericTooltipValueFormatter { AppendUnit = true });
			return CreateNominalValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Nominal value.
		/// </summary>
		public static TooltipLine CreateNominalValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(NominalValueLine, NominalValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for average value.
		/// </summary>
		/// <param name="value">Average value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Average value line</returns>
		public static TooltipLine CreateAverageValueLine(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			// Statistical lines carry no unit, and their default formatter appends neither unit
			// nor decimals.
			var tooltipValue = new NumericTooltipValue(value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter());
			return CreateAverageValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Average value.
		/// </summary>
		public static TooltipLine CreateAverageValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(AverageValueLine, AverageValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for median value.
		/// </summary>
		/// <param name="value">Median value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Median value line</returns>
		public static TooltipLine CreateMedianValueLine(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new NumericTooltipValue(value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter());
			return CreateMedianValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Median value.
		/// </summary>
		public static TooltipLine CreateMedianValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(MedianValueLine, MedianValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Maximum value.
		/// </summary>
		/// <param name="value">Maximum value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Maximum value line</returns>
		public static TooltipLine CreateMaximumValueLine(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new NumericTooltipValue(value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter());
			return CreateMaximumValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Maximum value.
		/// </summary>
		public static TooltipLine CreateMaximumValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(MaximumValueLine, MaximumValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Minimum value.
		/// </summary>
		/// <param name="value">Minimum value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Minimum value line</returns>
		public static TooltipLine CreateMinimumValueLine(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new NumericTooltipValue(value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter());
			return CreateMinimumValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Minimum value.
		/// </summary>
		public static TooltipLine CreateMinimumValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(MinimumValueLine, MinimumValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for range value.
		/// </summary>
		/// <param name="value">range value</param>
		/// <param name="decimals">Number of decimals</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Range value line</returns>
		public static TooltipLine CreateRangeValueLine(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new NumericTooltipValue(value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter());
			return CreateRangeValueLine(tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for Range value.
		/// </summary>
		public static TooltipLine CreateRangeValueLine(this NumericTooltipValue tooltipValue)
		{
			return new TooltipLine(RangeValueLine, RangeValueLabel, tooltipValue);
		}

		/// <summary>
		/// Create the tooltip line for CAD position.
		/// </summary>
		public static TooltipLine CreateCadPositionLine(Point3D? position, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			// The dictionary keeps the X, Y, Z order for the three coordinates; a null position
			// still yields three values, each holding null.
			var pairs = new Dictionary<string, double?>()
			{
				{ nameof(Point3D.X), position?.X },
				{ nameof(Point3D.Y), position?.Y },
				{ nameof(Point3D.Z), position?.Z },
			};

			// The default formatter is created per coordinate when none is given, because the null
			// coalescing runs inside the lambda for every pair.
			var tooltipValues = pairs.Select(pair => new NumericTooltipValue(pair.Key, pair.Value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter()));
			return new TooltipLine(CadPositionLine, CadPositionLabel, tooltipValues) { Separator = "  " };
		}

		/// <summary>
		/// Create the tooltip line for CAD direction.
		/// </summary>
		public static TooltipLine CreateCadDirectionLine(Vector3D? direction, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
		{
			// As for the position line, a null direction still yields three coordinate values,
			// each holding null, in X, Y, Z order.
			var pairs = new Dictionary<string, double?>()
			{
				{ nameof(Vector3D.X), direction?.X },
				{ nameof(Vector3D.Y), direction?.Y },
				{ nameof(Vector3D.Z), direction?.Z },
			};

			var tooltipValues = pairs.Select(pair => new NumericTooltipValue(pair.Key, pair.Value, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter()));
			return new TooltipLine(CadDirectionLine, CadDirectionLabel, tooltipValues) { Separator = "  " };
		}

		public static TooltipLine CreateMeasurementNameLine(string identifier, object measurementName = null)
		{
			var tooltipValues = new List<ITooltipValue>
            {
                new LiteralTooltipValue(identifier),
                new LiteralTooltipValue(
                    measurementName?.ToString(),
                    new TooltipValueFormatter<LiteralTooltipValue>(value => value.IsEmpty ? "" : "'" + value.Value + "'"))
            };
			return new TooltipLine(MeasurementLine, tooltipValues) { Separator = " " };
		}

		/// <summary>
		/// Create tooltip line for number of measurement values.
		/// </summary>
		/// <param name="measurementValuesCount">Measurement values count</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Measurement values count line</returns>
		public static TooltipLine CreateMeasurementValuesCountLine(int? measurementValuesCount, ITooltipValueFormatter<IntegerTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new IntegerTooltipValue(measurementValuesCount, valueFormatter ?? new IntegerTooltipValueFormatter());
			return CreateMeasurementValuesCountLine(tooltipValue);
		}

		/// <summary>
		/// Create tooltip line for Measurement Values count.
		/// </summary>
		public static TooltipLine CreateMeasurementValuesCountLine(this IntegerTooltipValue tooltipValue)
		{
			return new TooltipLine(MeasurementValuesCountLine, MeasurementValuesCountLabel, tooltipValue);
		}

		/// <summary>
		/// Create tooltip line for Comment value.
		/// </summary>
		/// <param name="comment">Comment string</param>
		/// <param name="valueFormatter">Optional value formatter. If it is null, a default value formatter will be used.</param>
		/// <returns>Comment line</returns>
		public static TooltipLine CreateCommentLine(string comment, ITooltipValueFormatter<LiteralTooltipValue> valueFormatter = null)
		{
			var tooltipValue = new LiteralTooltipValue(comment, valueFormatter ?? new LiteralTooltipValueFormatter());
			return CreateCommentLine(tooltipValue);
		}

		/// <summary>
		/// Create tooltip line for Comment value.
		/// </summary>
		public static TooltipLine CreateCommentLine(this LiteralTooltipValue tooltipValue)
		{
			return new TooltipLine(CommentLine, CommentLabel, tooltipValue);
		}

		/// <summary>
		/// Create tooltip line for Bundle description.
		/// </summary>
		/// <param name="tooltipValue">value to display in the description line</param>
		/// <param name="plotData">PlotData</param>
		public static TooltipLine CreateBundleDescriptionLine(this ITooltipValue tooltipValue, PlotData plotData)
		{
			// Grouped data is described by the localized name of its grouping type; ungrouped data
			// uses the bundle's own type description.
			string bundleDescription = plotData.DataIsGrouped ? new LocalizableEnumConverter(typeof(DataGroupingType)).ConvertToString(plotData.GroupingType) : plotData.BundleTypeDescription;
			return CreateBundleDescriptionLine(tooltipValue, bundleDescription);
		}

		/// <summary>
		/// Create tooltip line for Bundle description.
		/// </summary>
		/// <param name="tooltipValue">value to display in the description line</param>
		/// <param name="description">Bundle description</param>
		public static TooltipLine CreateBundleDescriptionLine(this ITooltipValue tooltipValue, string description)
		{
			return new TooltipLine(BundleDescriptionLine, description, tooltipValue);
		}

		/// <summary>
		/// Create the value for the bundle description line.
		/// </summary>
		/// <param name="hyperLinkData">hyperlink parameters delivered by the characteristic</param>
        public static ITooltipValue CreateBundleDescriptionValue(IMeasurementService measurementService, Configuration configuration, PlotData plotData, DataBundle bundle, TooltipHyperLinkData hyperLinkData = null)
		{
			// The long text becomes the displayed value and the short text feeds the hyperlink
			// tooltip, so the bundle name is resolved twice with different appearances.
			var fullXAxisTextParameter = DataBundleNameHelper.DataBundleNameInterpreter(measurementService, configuration, plotData, bundle, XAxisTextAppearance.LongText);
            var shortXAxisTextParameter = DataBundleNameHelper.DataBundleNameInterpreter(measurementService, configuration, plotData, bundle, XAxisTextAppearance.ShortText);
            var hyperlinkData = HyperlinkTooltipProvider.CreateHyperlinkDataForRuntimeModifier(hyperLinkData, 
                                    HyperlinkTooltipProvider.CreateHyperlinkTooltipForRuntimeModifier(shortXAxisTextParameter));

			// The literal value is wrapped as a hyperlink only if the provider can create one from
			// the given data; the name of the method suggests the plain value may be returned
			// otherwise.
			return HyperlinkTooltipProvider.TryCreateHyperlinkTooltipValue(new LiteralTooltipValue(fullXAxisTextParameter), hyperlinkData);
		}

		public static TooltipLine CreateTooltipTitle(IEnumerable<IInspectionPlanEntity> entities)
		{
            var pathInfoList = entities?.FilterNull().ToList();
            // Null entries are dropped first, so a sequence holding only nulls yields no title,
            // the same as a null or empty sequence; callers must handle a null return.
            if (pathInfoList == null || pathInfoList.IsEmpty()) return null;

            var values = new List<ITooltipValue>();

            // Only distinct, non-null parent paths take part in finding the common parent, so
            // several characteristics under one parent count once.
            var commonParent = pathInfoList.Select(p => p.Path.ParentPath).Distinct().FilterNull().FindCommonParent();
            // Up to MaxEntitiesCount (3) characteristics are listed one by one; with more, a
            // single summary text gives the count and the common parent name, e.g. 5 entities give
            // one value instead of five.
            if (pathInfoList.Count <= MaxEntitiesCount)
            {
                foreach (var iPath in pathInfoList)
                {
                    // A path equal to the common parent is shown in full, since a path relative to
                    // itself would carry no name; all others are shown relative to the common
                    // parent to keep the title short.
                    string path = commonParent == iPath.Path ? iPath.Path.ToString() : iPath.Path.AsRelativePathStringTo(commonParent);
                    values.Add(new SelectableTooltipValue(new LiteralTooltipValue(path)));
                }
            }
            else
            {
                // The summary relies on a common parent being found here, since its name is read
                // without a null check.
                values.Add(new LiteralTooltipValue(ResourceHelper.Format(typeof(TooltipFactory), "NumberOfCharacteristicsBelowPath", pathInfoList.Count, commonParent.Name)));
            }

			return new TooltipLine(CharacteristicsTitle, values) { Separator = ", " };
		}

		public static ITooltipExtensionViewModel CreateExtension(IDataBindingService dataBindingService, Zenlelio.WELVIREL.NGPS.Element.Element element, IEnumerable<IInspectionPlanEntity> entities)
		{
			var measurementEntities = entities?.FilterNull().ToArray();
			// The page reference extension is offered only for one to MaxEntitiesCount entities,
			// matching the limit at which the title lists characteristics individually; otherwise
			// null is returned.
			if (measurementEntities != null && !measurementEntities.IsNullOrEmpty() && measurementEntities.Length <= MaxEntitiesCount)
			{
				// Without an element page there is nothing to reference, so null is returned even
				// when the entity count fits.
				if (element?.Page != null)
				{
					return new TooltipPageReferenceExtensionViewModel(dataBindingService, element.Page, measurementEntities);
				}
			}

			return null;
		}

		#endregion
    }
}
