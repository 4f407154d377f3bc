/*
 * Turns a measurement search description into the text shown for a database selection. ConvertTo
 * writes a sentence for the search strategy. Unless short output was requested, it then appends
 * grouping and filter parts through helpers that all write into the same StringBuilder. Attribute
 * names, catalog values and grouping definitions come from the inspection plan service, but only
 * while it reports a connection. Otherwise numeric keys or a generic resource text are written
 * instead.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Operation = Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Operation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public class QdbSelectionTypeConverter : TypeConverter
    {
        /// <summary>
        /// When true, only the strategy sentence is produced and the grouping and filter details
        /// are left out.
        /// </summary>
        private readonly bool _ShortOutput;

        /// <summary>
        /// Supplies the connection state, configuration and catalogs, and is required, so the
        /// constructor throws on null.
        /// </summary>
        private readonly IInspectionPlanService _Model;

        public QdbSelectionTypeConverter(IInspectionPlanService model, bool shortOutput = false)
        {
            _Model = model ?? throw new ArgumentNullException(nameof(model));
            _ShortOutput = shortOutput;
        }

        /// <summary>
        /// Builds the text in two stages: a strategy-specific sentence, then optional grouping and
        /// filter parts. If the destination is not string, or the value is not a search criteria
        /// description, it returns the localized no-selection text and does not defer to the base
        /// converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is MeasurementSearchCriteria.SearchCriteriaDescription searchCriteria))
            {
                return ResourceHelper.Get(typeof(QdbSelectionTypeConverter), "NoSelection");
            }

            var sb = new StringBuilder();
            switch (searchCriteria.SearchStrategy)
            {
                // LastN describes only the count, so with a null LastMeasurements nothing is
                // written for this part.
                case MeasurementSearchCriteria.MeasurementSearchStrategy.LastN:
                    if (searchCriteria.LastMeasurements != null)
                    {
                        sb.Append(ResourceHelper.Format(typeof(QdbSelectionTypeConverter), "LastNMeasurements", searchCriteria.LastMeasurements.Count));
                    }
                    break;

                case MeasurementSearchCriteria.MeasurementSearchStrategy.ByDate:
                    // Only the two date criteria kinds matched here produce text, and any other
                    // kind leaves this part empty.
                    switch (searchCriteria.DateSearchCriteria)
                    {
                        case MeasurementSearchCriteria.LastPeriodDateSearchCriteriaDescription lastPeriod:
                            sb.Append(ResourceHelper.Get(typeof(QdbSelectionTypeConverter), "Measurements"));
                            sb.Append(" ");
                            sb.Append(lastPeriod);
                            break;
                        case MeasurementSearchCriteria.TimeSpanDateSearchCriteriaDescription timeSpan:
                            sb.Append(ResourceHelper.Get(typeof(QdbSelectionTypeConverter), "Measurements"));
                            // Times are shown only when both ends exist and both have a nonzero
                            // time of day. For example, a start at 08:30 and an end at midnight
                            // show dates only, because the end is zero ticks into its day. A null
                            // end makes the lifted comparison false.
                            var showTime = timeSpan.StartTime?.TimeOfDay.Ticks > 0 && timeSpan.EndTime?.TimeOfDay.Ticks > 0;
                            // The long time format is used when either end has nonzero seconds, so
                            // both ends are written in the same format.
                            var showSeconds = timeSpan.StartTime.HasValue && timeSpan.EndTime.HasValue && (timeSpan.StartTime.Value.Second != 0 || timeSpan.EndTime.Value.Second != 0);
                            if (timeSpan.StartTime != null)
                            {
                                sb.Append(" ").Append(ResourceHelper.Format(typeof(QdbSelectionTypeConverter), "FromTime", CreateDateTimeString(timeSpan.StartTime.Value, showTime, showSeconds)));
                            }

                            if (timeSpan.EndTime != null)
                            {
                                sb.Append(" ").Append(ResourceHelper.Format(typeof(QdbSelectionTypeConverter), "ToTime", CreateDateTimeString(timeSpan.EndTime.Value, showTime, showSeconds)));
                            }

                            break;
                    }
                    break;

                case MeasurementSearchCriteria.MeasurementSearchStrategy.ByAttribute:
                    // This part is skipped while disconnected, because the condition text needs
                    // the service's configuration and catalogs.
                    if (searchCriteria.SpecificSelection.SpecificAttributeConditionSearch != null && _Model.IsConnected)
                    {
                        // The text is appended as it is, so a brace in an attribute name or value
                        // is written literally.
                        sb.Append(ConvertAttributeCondition(searchCriteria.SpecificSelection.SpecificAttributeConditionSearch, _Model.Configuration, _Model.Catalogs));
                    }

                    break;

                case MeasurementSearchCriteria.MeasurementSearchStrategy.Specific:
                    if (searchCriteria.SpecificSelection.SpecificMeasUuidSearch != null)
                    {
                        sb.Append(ResourceHelper.Format<QdbResources>("SelectedMeasurementsInfo", searchCriteria.SpecificSelection.SpecificMeasUuidSearch.Length));
                    }

                    break;

                // Unspecified leaves the strategy part empty, so the result may hold only grouping
                // and filter text, or nothing at all.
                case MeasurementSearchCriteria.MeasurementSearchStrategy.Unspecified:
                    break;

                // Any strategy value outside the handled cases throws instead of producing partial
                // text.
                default:
                    throw new InvalidOperationException(string.Format("Unknown measurement search startegy: {0}", searchCriteria.SearchStrategy));
            }

            if (!_ShortOutput)
            {
                this.AppendGroupingInformation(searchCriteria.Settings, sb);
                // A specific UUID selection is described by its count alone, so filters are not
                // listed for it.
                if (searchCriteria.SearchStrategy != MeasurementSearchCriteria.MeasurementSearchStrategy.Specific)
                {
                    this.AppendFilterInformation(searchCriteria.FilterConditions, sb);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one condition per line and adds a line break only when text already precedes it,
        /// so an empty strategy part does not produce a leading blank line. While disconnected it
        /// writes one generic custom text, with no separator, in place of the conditions. Count is
        /// read first, so the collection must not be null.
        /// </summary>
        private void AppendFilterInformation(System.Collections.Generic.ICollection<AttributeConditionDescription> filterConditions, StringBuilder sb)
        {
            if (filterConditions.Count == 0)
            {
                return;
            }

            if (_Model.IsConnected)
            {
                foreach (var condition in filterConditions)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(ConvertAttributeCondition(condition, _Model.Configuration, _Model.Catalogs));
                }
            }
            else
            {
                sb.Append(ResourceHelper.Get(typeof(QdbSelectionTypeConverter), "Custom"));
            }
        }

        /// <summary>
        /// Produces "► name symbol value". For example, key 12 with no configured name and value 5
        /// gives "► K12 ", then the localized symbol, then " 5". The symbol's resource key is
        /// "Symbol." followed by the operation name, after the special operation has been merged
        /// in.
        /// </summary>
        private static string ConvertAttributeCondition(AttributeConditionDescription conditionDescription, Configuration configuration, CatalogCollection catalogs)
        {
            var attributeName = GetAttributeDescription(configuration, conditionDescription.Definition.Key);
            var operationText = ResourceHelper.Get(typeof(Operation), "Symbol." + conditionDescription.Operation.ConvertToOperation(conditionDescription.SpecialOperation).ToString());
            var valueText = conditionDescription.ValueToString(catalogs, configuration?.CatalogAttributes);

            return "► " + $@"{attributeName} {operationText} {valueText}";
        }

        /// <summary>
        /// Falls back to "K" followed by the numeric key when the configuration is null or has no
        /// name for that key, e.g. key 7 gives "K7".
        /// </summary>
        private static string GetAttributeDescription(Configuration configuration, ushort key)
        {
            var name = configuration?.GetName(key);

            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            return $"K{key}";
        }

        /// <summary>
        /// Adds nothing when the group type is None or no grouping key is set. The key's number is
        /// the default label. It is replaced by the definition's description only when the service
        /// is connected and the key is defined. The time-range wording is used only for a DateTime
        /// attribute that has a time span.
        /// </summary>
        private void AppendGroupingInformation(MeasurementSearchCriteria.SearchCriteriaSettings searchCriteriaSettings, StringBuilder sb)
        {
            if (searchCriteriaSettings.GroupType == MeasurementService.MeasurementCriteriaGroupType.None || searchCriteriaSettings.GroupBy is null)
            {
                return;
            }

            var attributeName = searchCriteriaSettings.GroupBy.Value.ToString();
            var isDateTime = false;

            if (this._Model.IsConnected)
            {
                var definition = _Model.Configuration?.GetDefinition(searchCriteriaSettings.GroupBy.Value);
                if (definition is not null)
                {
                    attributeName = definition.Description;
                    isDateTime = definition is AttributeDefinition attributeDefinition && attributeDefinition.Type == AttributeType.DateTime;
                }
            }

            if (isDateTime && searchCriteriaSettings.GroupByTimeSpan != null)
            {
                // The resource key is the range enum type's full name, a dot, and the range type
                // name.
                var dateGroupResource = ResourceHelper.Get<DateTimeRange>($"{typeof(DateTimeRange.DateTimeRangeType).FullName}.{searchCriteriaSettings.GroupByTimeSpan.Type}");
                // Any group type other than Grouped that got past the None check is written as
                // separated.
                var text = searchCriteriaSettings.GroupType == MeasurementService.MeasurementCriteriaGroupType.Grouped ? "GroupedByTime" : "SeparatedByTime";
                sb.Append(", ").Append(ResourceHelper.Format(typeof(QdbSelectionTypeConverter), text, attributeName, dateGroupResource));
                return;
            }

            var resourceName = searchCriteriaSettings.GroupType == MeasurementService.MeasurementCriteriaGroupType.Grouped ? "GroupedBy" : "SeparatedBy";
            sb.Append(", ").Append(ResourceHelper.Format(typeof(QdbSelectionTypeConverter), resourceName, attributeName));
        }

        /// <summary>
        /// Writes the date only, unless showTime is set. In that case the time is appended in short
        /// form, or in long form when seconds matter, using the current culture's patterns.
        /// </summary>
        private static string CreateDateTimeString(DateTime dateTime, bool showTime, bool showSeconds)
        {
            var dateString = dateTime.ToShortDateString();
            if (showTime)
            {
                dateString += " " + (showSeconds ? dateTime.ToLongTimeString() : dateTime.ToShortTimeString());
            }

            return dateString;
        }

        /// <summary>
        /// Reports string conversion as always possible and passes every other target type to the
        /// base class.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }
    }
}
