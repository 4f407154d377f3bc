/*
 * Builds the reporting system variables that read reference measurement data for a report element,
 * and evaluates them when a report asks for them. GetSystemVars registers two families of
 * variables, one for measurement attributes and one for measured values, each in a one-, two- and
 * three-argument form, and all of them call into the GetReferenceMeasurementSystemVar overload
 * chain. Evaluation takes the element from the calling context, checks the attribute key against
 * the inspection plan configuration and loads the element's measurements. The measured-value key
 * then goes through data binding and search criteria to per-entity reference values. Measurement
 * keys are instead read from the reference measurements of the element's parent part, and an
 * optional index picks one entry, counting from the end when it is negative.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using InspectionPlanService;
using System;
using System.Linq;
using DataBindingService;
using Element;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using MeasurementSearchCriteria;
using MeasurementService;
using NGPS.Data.DataBinding;
using PiWeb.Api.Common.Data;
using PiWeb.Api.DataService.Rest;
using PiWeb.Common;
using PiWeb.Common.Attributes;
using PiWeb.Common.Localization;
using PiWeb.InspectionPlan;
using NGPS;
using NGPS.Data.Qdb.SystemVars.Implementation;
using NGPS.SystemVariables;
/// <summary>
/// System variables that represent current provider measurement.
/// </summary>
public class ReferenceMeasurementDataProviderSystemVars
{
    /// <summary>
    /// The constructor sets these four services and nothing reassigns them, so every evaluation and
    /// description callback shares the same instances.
    /// </summary>
    private readonly IInspectionPlanService _InspectionPlanService;
    private readonly IDataBindingService _DataBindingService;
    private readonly IMeasurementService _MeasurementService;
    private readonly ISearchCriteriaManager _SearchCriteriaManager;

    /// <summary>
    /// Creates an instance of <see cref="ReferenceMeasurementDataProviderSystemVars"/>.
    /// </summary>
    /// <param name="inspectionPlanService">A <see cref="IInspectionPlanService"/> instance that refers with which the system variables should be capable to interact.</param>
    /// <param name="dataBindingService">A <see cref="IDataBindingService"/> instance that is used to detect citation partners.</param>
    /// <param name="measurementService">A <see cref="IMeasurementService"/> instance.</param>
    /// <param name="searchCriteriaManager">A <see cref="ISearchCriteriaManager"/> instance.</param>
    public ReferenceMeasurementDataProviderSystemVars(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ISearchCriteriaManager searchCriteriaManager)
    {
        // Rejecting null here lets the later methods use the fields without null checks; only the
        // nested Configuration property is checked again.
        _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
        _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
        _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
        _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
    }

    /// <summary>
    /// Gets the system variables.
    /// </summary>
    /// <returns>A <see cref="ISystemVarCollection"/> instance containing the system variables.</returns>
    public (SystemVarCategory Category, ISystemVarCollection variables) GetSystemVars()
    {
        var variables = new SystemVarCollection();

        // Without a loaded configuration no variables are registered, but the category is still
        // returned with an empty collection.
        if (_InspectionPlanService.Configuration != null)
        {
            // This is the one-argument attribute form: the key defaults to the measurement time,
            // and the sample callbacks let an editor offer key choices while the plan service is
            // connected.
            var functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Measurement", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement"), SystemVarMeasurementDataType.Measurements, null, GetAttributeSystemVarDescription, GetAttributeSystemVarSamples, CanCreateSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Parameter0"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Measurement.Time);
            variables.Add(functionReferenceMeasurementAttribute);

            // This is the two-argument form. The index default of -1 selects the last matching
            // reference measurement, because GetMeasurementIndex maps -1 to length - 1.
            functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?, int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Measurement", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement"), SystemVarMeasurementDataType.Measurements, null, GetAttributeSystemVarDescription, GetAttributeSystemVarSamples, CanCreateSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Parameter0"), ResourceHelper.Get<LimitUsageSystemVars>("LimitUsage.Param.index.Descr"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Measurement.Time);
            functionReferenceMeasurementAttribute.ParameterInfos[1].SetDefaultValue(-1);
            variables.Add(functionReferenceMeasurementAttribute);

            // The three-argument form adds a catalog column key and registers no sample callbacks,
            // so no sample values are offered for it.
            functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Measurement", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement"), SystemVarMeasurementDataType.Measurements, null, GetAttributeSystemVarDescription, null, null) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Parameter0"), ResourceHelper.Get<LimitUsageSystemVars>("LimitUsage.Param.index.Descr"), ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Measurement.Time);
            functionReferenceMeasurementAttribute.ParameterInfos[1].SetDefaultValue(-1);
            variables.Add(functionReferenceMeasurementAttribute);

            // The value family defaults its key to the measured value, which is the only value key
            // that GetReferenceMeasurementSystemVar sends down the value path.
            functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Value", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.MeasurementValue"), SystemVarMeasurementDataType.MeasurementValues, null, GetAttributeSystemVarDescription, GetAttributeSystemVarSamples, CanCreateSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Get<DataProvider>("Qdb.Value.Parameter0"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Value.MeasuredValue);
            variables.Add(functionReferenceMeasurementAttribute);

            functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?, int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Value", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.MeasurementValue"), SystemVarMeasurementDataType.MeasurementValues, null, GetAttributeSystemVarDescription, GetAttributeSystemVarSamples, CanCreateSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Get<DataProvider>("Qdb.Value.Parameter0"), ResourceHelper.Get<LimitUsageSystemVars>("LimitUsage.Param.index.Descr"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Value.MeasuredValue);
            functionReferenceMeasurementAttribute.ParameterInfos[1].SetDefaultValue(-1);
            variables.Add(functionReferenceMeasurementAttribute);

            functionReferenceMeasurementAttribute = ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?>(new DataProviderSystemVar("Qdb.ReferenceMeasurement.Value", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.MeasurementValue"), SystemVarMeasurementDataType.MeasurementValues, null, GetAttributeSystemVarDescription, null, null) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                                                                  GetReferenceMeasurementSystemVar, ResourceHelper.Format<DataProvider>("Qdb.Measurement.Parameter0"), ResourceHelper.Get<LimitUsageSystemVars>("LimitUsage.Param.index.Descr"), ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"));
            functionReferenceMeasurementAttribute.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Value.MeasuredValue);
            functionReferenceMeasurementAttribute.ParameterInfos[1].SetDefaultValue(-1);
            variables.Add(functionReferenceMeasurementAttribute);
        }

        // The sub-category is returned together with the collection so the caller can group these
        // variables under reference measurements.
        return (ReportingSystemVarSubCategories.ReferenceMeasurement, variables);
    }

    private object GetReferenceMeasurementSystemVar(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
    {
        // Passing default (null) as the index makes the result the whole sequence rather than a
        // single entry.
        return GetReferenceMeasurementSystemVar(variable, context, key, default);
    }

    private object GetReferenceMeasurementSystemVar(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? index)
    {
        // A null catalog key makes catalog entries come back as a description object instead of
        // one column value.
        return GetReferenceMeasurementSystemVar(variable, context, key, index, default);
    }

    private object GetReferenceMeasurementSystemVar(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? index, [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey)
    {
        // A missing element or a missing key ends evaluation with null rather than an error.
        var element = context.ExtractElement();
        if (!key.HasValue || element == null)
        {
            return null;
        }

        // The nullable int argument is narrowed to the ushort form that the configuration uses to
        // look up attribute definitions.
        var attributeKey = (ushort)key.Value;
        // A key with no definition in the configuration, or no configuration at all, yields null
        // before any measurements are loaded.
        if (_InspectionPlanService.Configuration?.GetDefinition(attributeKey) == null)
        {
            return null;
        }

        // Any exception raised while loading or resolving measurements is swallowed, and the
        // variable evaluates to null just as when no data exists.
        try
        {
            var measurements = _MeasurementService.GetAllMeasurements(element);
            if (measurements == null)
            {
                return null;
            }

            // Only the measured-value key takes the value path. Other value keys match neither
            // branch and fall through to null.
            if (_InspectionPlanService.Configuration.IsValueKey(attributeKey) && attributeKey == WellKnownKeys.Value.MeasuredValue)
            {
                return GetSystemVariableFromReferenceMeasurementValue(element, measurements, index);
            }

            if (_InspectionPlanService.Configuration.IsMeasurementKey(attributeKey))
            {
                return GetSystemVariableFromReferenceMeasurementAttribute(element, measurements, attributeKey, index, catKey);
            }
        }
        catch
        {
        }

        return null;
    }

    private object GetSystemVariableFromReferenceMeasurementAttribute(Element consumer, IMeasurementViewCollection pageData, ushort attributeKey, int? measurementIndex, int? catalogColumnKey)
    {
        // Reference measurements come from the already loaded page data; an empty array means
        // there is nothing to select from.
        var referenceMeasurements = pageData.ReferenceMeasurements;
        if (referenceMeasurements.Length == 0)
        {
            return null;
        }

        // Only reference measurements whose PartUuid equals the consumer's parent part are kept,
        // so the index counts within that part alone.
        var partUuid = consumer.GetParentPartUuid(_InspectionPlanService, _MeasurementService);
        var partPrimaryMeasurements = referenceMeasurements.Where(m => m.Measurement.PartUuid == partUuid).ToArray();

        if (measurementIndex == null)
        {
            // With no index, the result is a deferred LINQ sequence holding one attribute value
            // per filtered measurement, and it is evaluated only when the caller enumerates it.
            return partPrimaryMeasurements.Select(m => GetMeasurementAttribute(m.Measurement, attributeKey, catalogColumnKey));
        }

        // For example, with three filtered measurements, index -1 gives 2, index 0 gives 0, and
        // index 3 or -4 gives null.
        var calcIndex = GetMeasurementIndex(measurementIndex.Value, partPrimaryMeasurements.Length);
        if (calcIndex != null)
        {
            return GetMeasurementAttribute(partPrimaryMeasurements[calcIndex.Value].Measurement, attributeKey, catalogColumnKey);
        }

        return null;
    }

    private object GetSystemVariableFromReferenceMeasurementValue(IDataBindingSource consumer, IMeasurementViewCollection pageData, int? measurementIndex)
    {
        // The value path needs exactly one bound entity; zero or several bound entities give null.
        var consumerEntities = _DataBindingService.GetEntities(consumer, false);
        if (consumerEntities.Count != 1)
        {
            return null;
        }

        // The search criteria supply the primary measurement key, which may be null, to the
        // reference value calculation.
        var searchCriteria = _SearchCriteriaManager.GetSearchCriteria(consumer.SearchCriteriaSelector);
        if (searchCriteria == null)
        {
            return null;
        }

        // The calculation returns values grouped by entity Uuid, and a null result ends
        // evaluation.
        var measurementValues = ReferenceMeasurement.CalculateReferenceMeasurementValues(_InspectionPlanService, pageData, searchCriteria.PrimaryMeasurementKeySettings?.PrimaryMeasurementKey);
        if (measurementValues == null)
        {
            return null;
        }

        var consumerEntity = consumerEntities[0];
        // A bound entity with no reference values in the result gives null.
        if (!measurementValues.TryGetValue(consumerEntity.Uuid, out var values))
        {
            return null;
        }

        if (measurementIndex == null)
        {
            // With no index, the whole value list for the entity is returned.
            return values;
        }

        // The index follows the same negative-from-end rule as the attribute path, applied to the
        // entity's value count.
        var calcIndex = GetMeasurementIndex(measurementIndex.Value, values.Count);
        if (calcIndex != null)
        {
            return values[calcIndex.Value];
        }

        return null;
    }

    private object GetMeasurementAttribute(Measurement measurement, ushort attributeKey, int? catalogColumnKey)
    {
        // Plain values are returned unchanged; only catalog entries are turned into something else
        // below.
        var measurementValue = measurement.GetValue(attributeKey);
        if (measurementValue is CatalogEntry catalogEntry)
        {
            // With a column key, only that catalog attribute's value is returned; without one, the
            // entry is wrapped together with the configuration's catalog attribute definitions.
            measurementValue = catalogColumnKey != null ? catalogEntry.GetAttributeValue((ushort)catalogColumnKey.Value) : new CatalogEntryDescription(catalogEntry, _InspectionPlanService.Configuration.CatalogAttributes);
        }

        return measurementValue;
    }

    private static int? GetMeasurementIndex(int index, int arrayLength)
    {
        // A negative index counts back from the end, so -1 with length 5 becomes 4. Anything still
        // outside 0 to length - 1 after this step, including any index when the length is 0,
        // returns null.
        var calcIndex = index < 0 ? arrayLength + index : index;
        if (calcIndex < 0 || calcIndex >= arrayLength)
        {
            return null;
        }

        return calcIndex;
    }

    private string GetAttributeSystemVarDescription(SystemVar variable, object[] arguments)
    {
        // Description text is produced by the shared operations using the plan service, so these
        // variables describe their arguments the same way as other attribute variables.
        return SharedSystemVarsOperations.GetAttributeSystemVarDescription(_InspectionPlanService, variable, arguments);
    }

    private SystemVarSampleValue[] GetAttributeSystemVarSamples(SystemVar variable, Element element, int parameterIndex)
    {
        // Samples depend only on the variable and parameter position; the element argument is not
        // passed on.
        return SharedSystemVarsOperations.GetAttributeSystemVarSamples(_InspectionPlanService, variable, parameterIndex);
    }

    private bool CanCreateSamples(SystemVar variable, Element element)
    {
        // Samples can be offered only while the inspection plan service reports that it is
        // connected.
        return _InspectionPlanService.IsConnected;
    }
}
