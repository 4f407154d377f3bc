/*
 * Publishes search-criteria system variables for the data provider category: the resulting search
 * criteria as text, the advanced measurement selection name, and a parameterized attribute
 * variable that is added only when an inspection plan configuration exists. Each evaluator takes
 * the element from the calling context, asks the search criteria manager for the criteria of that
 * element's page, and turns the result into a string. The attribute variable also carries
 * description and sample callbacks, which read the visible measurement attributes from the
 * configuration. The three injected services are held in readonly fields and used by all of these
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    public class SearchCriteriaDataProviderSystemVars
    {
        private readonly IInspectionPlanService _InspectionPlanService;

        private readonly ISearchCriteriaManager _SearchCriteriaManager;

        private readonly IMeasurementService _MeasurementService;

        public SearchCriteriaDataProviderSystemVars(IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, IMeasurementService measurementService)
        {
            // A null for any service fails here with an ArgumentNullException naming that
            // parameter, not later inside an evaluator.
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
        }

        /// <summary>
        /// The collection is rebuilt on every call, so the attribute variable appears only if the
        /// configuration is non-null at the time of this call.
        /// </summary>
        public (SystemVarCategory Category, ISystemVarCollection SystemVars) GetSystemVars()
        {
            // The first two variables are registered unconditionally; their CategoryGroup
            // priorities (4000 and 1000) decide how they are grouped against each other.
            var vars = new SystemVarCollection
            {
                ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Qdb.SearchCriteria", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Prop.SearchCriteria"), SystemVarMeasurementDataType.None) { CategoryGroup = SystemVarOrderAttribute.Priority4000 }, GetSearchCriteria),
                ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Qdb.AdvancedMeasurementSelection.Name", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Prop.AmsName"), SystemVarMeasurementDataType.None) { CategoryGroup = SystemVarOrderAttribute.Priority1000 }, GetAdvancedMeasurementSelection)
            };

            if (_InspectionPlanService.Configuration != null)
            {
                // BuildUnknown wires in the description and sample callbacks below, and the
                // formatted resource text names parameter 0.
                var attributeVar = ParameterSystemVarBuilder.BuildUnknown(new DataProviderSystemVar("Qdb.SearchCriteriaAttribute", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.SearchCriteriaAttribute"), SystemVarMeasurementDataType.None, null, GetAttributeSystemVarDescription, GetAttributeSystemVarSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 }, GetSearchCriteriaAttributeVariable, ResourceHelper.Format<DataProvider>("Qdb.SearchCriteriaAttribute.Parameter0"));
                // GetAttributeSystemVarSamples reads this default back through
                // GetDefaultParameterValues before it overwrites index 0.
                attributeVar.ParameterInfos[0].SetDefaultValue(MetaAttributes.Measurement.MeasTime);
                vars.Add(attributeVar);
            }

            return (ReportingSystemVarSubCategories.SearchCriteria, vars);
        }

        private object GetSearchCriteria(SystemVar variable, CallingContext context)
        {
            // With no element or no page, the result is null rather than an empty string.
            var element = context.ExtractElement();
            if (element?.Page == null)
            {
                return null;
            }

            var searchCriteriaDescription = _SearchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(element.Page, element));

            // ($ams layer exists? and GetAllMeasUuids count > $ams layer.UUIDs count?) Then replace UUIDs with origin layer UUIDs, which are filtered in a second step by the ams layer.
            // Since PI server "add measurement by..." measUuid search in the first place interprets every given measurement id (from ams measurements selection) from all available measurements and not just from original measurement selection.
            if (searchCriteriaDescription?.SpecificSelection?.SpecificMeasUuidSearch != null)
            {
                var allMeasurements = _MeasurementService.GetAllMeasurements(element);
                if (_SearchCriteriaManager.IsAms(element))
                {
                    // Intersect keeps only UUIDs that occur among the element's measurements, in
                    // that list's order and without duplicates; e.g. all measurements {A,B,C} and
                    // search {C,A,X} become {A,C}.
                    searchCriteriaDescription.SpecificSelection.SpecificMeasUuidSearch = allMeasurements.Measurements.Select(m => m.UUID).Intersect(searchCriteriaDescription.SpecificSelection.SpecificMeasUuidSearch).ToArray();
                }
            }

            // The description, possibly narrowed above, is serialized by QdbSelectionTypeConverter
            // using the inspection plan service.
            return new QdbSelectionTypeConverter(_InspectionPlanService, false).ConvertToString(searchCriteriaDescription);
        }

        private object GetAdvancedMeasurementSelection(SystemVar variable, CallingContext context)
        {
            var element = context.ExtractElement();
            if (element?.Page == null)
            {
                return null;
            }

            // A missing AMS layer yields "", while a missing element or page yields null, so
            // callers can tell the two cases apart.
            return _SearchCriteriaManager.GetAmsLayer(SearchCriteriaSelector.Create(element.Page, element))?.Name ?? "";
        }

        private string GetAttributeSystemVarDescription(SystemVar variable, object[] arguments)
        {
            var s = new StringBuilder();

            // With no argument or no configuration, the description is empty text.
            if (arguments == null || arguments.IsEmpty() || _InspectionPlanService?.Configuration == null)
            {
                return s.ToString();
            }

            // Convert.ToUInt16 throws an OverflowException for values outside 0 to 65535 (e.g. -1)
            // and a FormatException for non-numeric strings.
            var key = Convert.ToUInt16(arguments[0]);
            s.Append(GetAttributeKeyDescription(_InspectionPlanService, key));

            return s.ToString();
        }

        private string GetAttributeKeyDescription(IInspectionPlanLookupService inspectionPlanService, ushort key)
        {
            // A definition in the configuration takes precedence; only when none exists do the two
            // fixed keys below get localized fallback text, and any other key gets "".
            var definition = inspectionPlanService.Configuration?.GetDefinition(key);
            if (definition != null)
            {
                return definition.Description;
            }

            if (key == 1002)
            {
                return ResourceHelper.Get<DataProvider>("PartName");
            }
            else if (key == 2002)
            {
                return ResourceHelper.Get<DataProvider>("CharacteristicName");
            }
            
            return "";
        }

        public SystemVarSampleValue[] GetAttributeSystemVarSamples(SystemVar variable, NGPS.Element.Element element, int parameterIndex)
        {
            var samples = new List<SystemVarSampleValue>();

            if (_InspectionPlanService.Configuration == null)
            {
                return samples.ToArray();
            }

            var attributeDefinitions = new List<AbstractAttributeDefinition>();
            // Only this variable name collects attribute definitions; any other variable gets an
            // empty sample array.
            if (variable.Name == "Qdb.SearchCriteriaAttribute")
            {
                attributeDefinitions.AddRange(
                            _InspectionPlanService.Configuration.MeasurementAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a))
                        );
            }

            // One arguments array is reused across the loop; only index 0 is replaced for each
            // definition, and the other parameters keep their defaults.
            var arguments = variable.GetDefaultParameterValues();
            foreach (var definition in attributeDefinitions)
            {
                var order = SystemVarOrderAttribute.Default;

                if (variable.Name == "Qdb.SearchCriteriaAttribute")
                {
                    order = SystemVarOrderAttribute.Priority3000;
                }
                                
                arguments[0] = definition.Key;

                // A parameterIndex of -1 asks for complete call expressions, 0 asks for bare key
                // values, and any other index produces no samples.
                if (parameterIndex != -1)
                {
                    if (parameterIndex == 0)
                    {
                        // The key is formatted with the invariant culture, so key 12 always
                        // becomes "12" regardless of the user's locale.
                        samples.Add(new SystemVarSampleValue(definition.Key.ToString(CultureInfo.InvariantCulture), definition.Description, null, order));
                    }
                }
                else
                {
                    // GenerateCall builds the expression text from the variable and the current
                    // arguments, with index 0 set to this definition's key.
                    samples.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, arguments), definition.Description, null, order));
                }
            }
            return samples.ToArray();
        }

        /// <summary>
        /// A null key is compared through lifted equality, so it matches no condition and the
        /// result is "".
        /// </summary>
        private object GetSearchCriteriaAttributeVariable(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
        {
            var element = context.ExtractElement();
            if (element?.Page == null)
            {
                return null;
            }

            var searchCriteriaDescription = _SearchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(element.Page, element));

            // Filter conditions are searched before the specific attribute search, and the first
            // condition with a matching key wins.
            foreach (var filter in searchCriteriaDescription.FilterConditions)
            {
                if (filter.Definition.Key == key)
                {
                    return FilterToString(filter);
                }
            }

            // The specific attribute condition is considered only when the search strategy is
            // ByAttribute.
            if (searchCriteriaDescription.SearchStrategy == MeasurementSearchStrategy.ByAttribute && searchCriteriaDescription.SpecificSelection.SpecificAttributeConditionSearch.Definition.Key == key)
            {
                return FilterToString(searchCriteriaDescription.SpecificSelection.SpecificAttributeConditionSearch);
            }

            return "";
        }

        private string FilterToString(PiWeb.InspectionPlan.ConditionDescription filter)
        {
            // With no configuration, null is passed for the catalog attributes.
            var value = filter.ValueToString(_InspectionPlanService.Catalogs, _InspectionPlanService.Configuration?.CatalogAttributes);

            // An empty value combined with a non-default special operation is replaced by that
            // operation's localized enum name; otherwise the value is returned as is, even if it
            // is empty.
            if (string.IsNullOrEmpty(value) && filter.SpecialOperation != default(SpecialOperation))
            {
                var converter = new LocalizableEnumConverter(typeof(SpecialOperation));
                return converter.ConvertToString(filter.SpecialOperation);
            }

            return value;
        }
    }
}
