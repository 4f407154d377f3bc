/*
 * Exposes four report system variables that read from and write to the measurement currently
 * selected for editing on a report element: edit status, selected measurement position, a
 * measurement attribute and a value attribute. GetSystemVars builds these variables and wires each
 * one to the private getter, setter, can-write, return-type, description, sample and value-list
 * callbacks defined below. Reads take the current measurement from the measurement service, and
 * take attribute definitions and catalogs from the inspection plan configuration. Writes go
 * through the edit measurement service or directly onto the current measurement. For the
 * measured-value key on attributive characteristics, catalog entries become numeric indexes on
 * write and entry descriptions again on read, and typed numbers may be shifted from a displayed
 * deviation back to an absolute value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// Holds the services that all callbacks share. The callbacks are instance methods, so the
    /// variables built in GetSystemVars stay bound to this instance and its services.
    /// </summary>
    public class EditableMeasurementDataProviderSystemVars
    {
        /// <summary>
        /// Attribute key of a characteristic's measured value. It is the default argument of the
        /// Value variable and the only key for which catalog conversion and deviation undo take
        /// place.
        /// </summary>
        private const ushort MeasuredValueKey = 1;

        private readonly IEditMeasurementService _EditMeasurementService;
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        /// <summary>
        /// Consulted only by Status, which reports Changed whenever the store has changes.
        /// </summary>
        private readonly IMeasurementStore _MeasurementStore;


        /// <summary>
        /// Every dependency is required. A null argument throws ArgumentNullException naming that
        /// parameter, so no callback below null-checks these fields.
        /// </summary>
        public EditableMeasurementDataProviderSystemVars(IEditMeasurementService editMeasurementService, IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ISearchCriteriaManager searchCriteriaManager, IMeasurementStore measurementStore)
        {
            _EditMeasurementService = editMeasurementService ?? throw new ArgumentNullException(nameof(editMeasurementService));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));
        }

        /// <summary>
        /// These names serve as the registered variable names and also as the switch labels in
        /// GetAttributeSystemVarSamples, so changing one also changes which attribute set that
        /// variable offers as samples.
        /// </summary>
        public const string EditableMeasurementName = "Qdb.EditableMeasurement.Measurement";
        public const string EditableMeasurementValueName = "Qdb.EditableMeasurement.Value";
        public const string EditableMeasurementPositionName = "Qdb.EditableMeasurement.MeasurementPosition";
        public const string EditableMeasurementStatusName = "Qdb.EditableMeasurement.Status";

        /// <summary>
        /// Evaluated on each read, not cached, so the Status variable reflects the store at the
        /// moment the expression is evaluated.
        /// </summary>
        private EditableMeasurementStatus Status => _MeasurementStore.HasChanges ? EditableMeasurementStatus.Changed : EditableMeasurementStatus.UnChanged;


        /// <summary>
        /// Builds the collection and the category it belongs to. Status gets a plain
        /// DataProviderSystemVar with no write callbacks. Position, Measurement and Value are
        /// EditableMeasurementSystemVar instances with setter and can-write callbacks. Measurement
        /// and Value take one attribute-key parameter, and its default is assigned after
        /// construction.
        /// </summary>
        public (SystemVarCategory category, ISystemVarCollection sysVars) GetSystemVars()
        {
            var sysVars = new SystemVarCollection();

            // Qdb.EditableMeasurement.Status
            sysVars.Add(
                ParameterSystemVarBuilder.Build<string>(
                    new DataProviderSystemVar(
                        EditableMeasurementStatusName,
                        ReportingSystemVarCategories.DataProvider,
                        ResourceHelper.Get<EditMeasurementService>("EditableMeasurement.Status"),
                        SystemVarMeasurementDataType.None,
                        null,
                        null,
                        null,
                        null) { CategoryGroup = SystemVarOrderAttribute.Priority4000 },
                    (v, e) =>
                        new LocalizableEnumConverter(typeof(EditableMeasurementStatus)).ConvertToString(Status)
                )
            );

            // Qdb.EditableMeasurement.MeasurementPosition
            sysVars.Add(
                ParameterSystemVarBuilder.Build<int?>(
                    new EditableMeasurementSystemVar(
                        _EditMeasurementService,
                        EditableMeasurementPositionName,
                        ResourceHelper.Get<EditMeasurementService>("EditableMeasurement.MeasurementPosition"),
                        SystemVarMeasurementDataType.None,
                        SetCurrentMeasurementPosition,
                        CanWriteCurrentMeasurementPosition,
                        GetMeasurementPositionType,
                        null,
                        null,
                        null) { CategoryGroup = SystemVarOrderAttribute.Priority4000 },
                    GetCurrentMeasurementPosition
                )
            );

            // Qdb.EditableMeasurement.Measurement
            var measurementVariable = ParameterSystemVarBuilder.BuildUnknown<int?>(
                    new EditableMeasurementSystemVar(
                    _EditMeasurementService,
                    EditableMeasurementName,
                    ResourceHelper.Get<EditMeasurementService>("MeasurementSystemVar"),
                    SystemVarMeasurementDataType.Measurements,
                    SetMeasurementSystemVariableValue,
                    CanWriteMeasurementSystemVariableValue,
                    GetAttributeType,
                    null,
                    GetAttributeSystemVarDescription,
                    GetAttributeSystemVarSamples) { CategoryGroup = SystemVarOrderAttribute.Priority3000 },
                GetMeasurementSystemVariableValue,
                ResourceHelper.Format<DataProvider>("Qdb.Measurement.Parameter0")) as EditableMeasurementSystemVar;

            // Called without an argument, the Measurement variable reads the measurement time
            // attribute.
            measurementVariable.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Measurement.Time);
            measurementVariable.ValueListType = ValueListType.NoValueList;
            // The list is computed at request time from the element, using the attribute key that
            // the element's own expression passes.
            measurementVariable.ValueListHandler = (v, elem) => GetCatalogValueList(elem);

            sysVars.Add(measurementVariable);

            // Qdb.EditableMeasurement.Value
            var measurementValueVariable = ParameterSystemVarBuilder.BuildUnknown<int?>(
                    new EditableMeasurementSystemVar(
                    _EditMeasurementService,
                    EditableMeasurementValueName,
                    ResourceHelper.Get<EditMeasurementService>("MeasurementValueSystemVar"),
                    SystemVarMeasurementDataType.MeasurementValues,
                    SetMeasurementValueSystemVariableValue,
                    CanWriteMeasurementValueSystemVariableValue,
                    GetAttributeType,
                    null,
                    GetAttributeSystemVarDescription,
                    GetAttributeSystemVarSamples) { CategoryGroup = SystemVarOrderAttribute.Priority2000 },
                GetMeasurementValueSystemVariableValue,
                ResourceHelper.Format<DataProvider>("Qdb.Value.Parameter0")) as EditableMeasurementSystemVar;

            // Called without an argument, the Value variable addresses the measured value, which
            // is also the key that gets catalog and deviation handling on write.
            measurementValueVariable.ParameterInfos[0].SetDefaultValue(MeasuredValueKey);
            // GetValueValueList offers the characteristic's value catalog for the measured-value
            // key and falls back to attribute catalogs for other keys.
            measurementValueVariable.ValueListHandler = (v, elem) => GetValueValueList(elem);
            measurementValueVariable.ValueListType = ValueListType.NoValueList;

            sysVars.Add(measurementValueVariable);

            return (new SystemVarCategory("EditableMeasurementSystemVarCategory", ResourceHelper.Get<EditMeasurementService>("EditableMeasurementSystemVarCategory")), sysVars);
        }


        /// <summary>
        /// Returns the configured description of the attribute whose key is the first argument.
        /// Missing arguments, a missing configuration or an unknown key give an empty string.
        /// Convert.ToUInt16 throws OverflowException for a key outside 0 to 65535.
        /// </summary>
        private string GetAttributeSystemVarDescription(SystemVar variable, object[] arguments)
        {
            if (arguments == null || arguments.IsEmpty())
                return string.Empty;

            return _InspectionPlanService.Configuration?.GetDefinition(Convert.ToUInt16(arguments[0]))?.Description ?? string.Empty;
        }

        /// <summary>
        /// Produces one sample per measurement or value attribute definition, depending on which of
        /// the two variables asks. Any other variable name gets no samples. With parameterIndex -1
        /// each sample is a generated call text with the key filled in. With 0 each sample is the
        /// bare key. Any other index yields an empty array.
        /// </summary>
        private SystemVarSampleValue[] GetAttributeSystemVarSamples(SystemVar variable, Element.Element element, int parameterIndex)
        {
            // Without a connection to the inspection plan service, an empty array is returned
            // before the configuration is touched.
            if (!_InspectionPlanService.IsConnected)
                return new SystemVarSampleValue[0];

            var propertyDefinitions = new List<AbstractAttributeDefinition>();
            switch (variable.Name)
            {
                case EditableMeasurementName:
                    // A missing configuration adds nothing, so the loop below simply runs zero
                    // times.
                    propertyDefinitions.AddRange(_InspectionPlanService.Configuration?.MeasurementAttributes ?? Array.Empty<AbstractAttributeDefinition>());
                    break;
                case EditableMeasurementValueName:
                    propertyDefinitions.AddRange(_InspectionPlanService.Configuration?.ValueAttributes ?? Array.Empty<AbstractAttributeDefinition>());
                    break;
            }

            var sampleValues = new List<SystemVarSampleValue>();
            // The default parameter values act as a template. Only the first slot is overwritten
            // for each definition, right before the call text is generated from it.
            var arguments = variable.GetDefaultParameterValues();
            foreach (var definition in propertyDefinitions)
            {
                // The priority mirrors the CategoryGroup given to each variable in GetSystemVars,
                // so samples sort alongside their variable.
                var orderAttribute = SystemVarOrderAttribute.Default;

                switch (variable.Name)
                {
                    case EditableMeasurementName:
                        orderAttribute = SystemVarOrderAttribute.Priority3000;
                        break;
                    case EditableMeasurementValueName:
                        orderAttribute = SystemVarOrderAttribute.Priority2000;
                        break;
                }

                // Example: for a definition with key 4, parameterIndex -1 yields the engine's call
                // text for this variable with argument 4, while parameterIndex 0 yields just "4".
                arguments[0] = definition.Key;
                if (parameterIndex != -1)
                {
                    if (parameterIndex == 0)
                        sampleValues.Add(new SystemVarSampleValue(definition.Key.ToString(CultureInfo.InvariantCulture), definition.Description, null, orderAttribute));
                }
                else
                    sampleValues.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, arguments), definition.Description, null, orderAttribute));
            }

            return sampleValues.ToArray();
        }

        /// <summary>
        /// Zero-based selection index as kept by the edit measurement service. The Position
        /// variable converts it to and from a one-based position.
        /// </summary>
        private int GetCurrentMeasurementIndex(IDataBindingSource element)
        {
            return _EditMeasurementService.GetSelectedMeasurementIndex(element);
        }

        /// <summary>
        /// A context without an element gives null.
        /// </summary>
        private int? GetCurrentMeasurementPosition(SystemVar variable, CallingContext context)
        {
            var element = context.ExtractElement();

            if (element == null)
                return null;

            // Adds one to present a one-based position, so selected index 0 is shown as 1.
            return GetCurrentMeasurementIndex(element) + 1;
        }

        /// <summary>
        /// Inverse of GetCurrentMeasurementPosition: a written position of 3 selects index 2. The
        /// value is parsed with the invariant culture, and Convert.ToInt32 throws for non-numeric
        /// input.
        /// </summary>
        private void SetCurrentMeasurementPosition(SystemVar variable, Element.Element element, object value)
        {
            var measurementIndex = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            _EditMeasurementService.SelectMeasurement(element, measurementIndex - 1);
        }

        /// <summary>
        /// Position is writable only for an element placed on a page, and only when the edit
        /// service allows measurement input for it.
        /// </summary>
        private bool CanWriteCurrentMeasurementPosition(SystemVar variable, Element.Element element)
        {
            if (element?.Page == null)
                return false;

            return _EditMeasurementService.IsMeasurementInputAllowed(element);
        }

        /// <summary>
        /// Lists the entries of the catalog referenced by the catalog attribute that the element's
        /// expression addresses. It returns null, not an empty array, when there is no
        /// configuration, no key, a non-catalog attribute, no catalog or no entries.
        /// </summary>
        private object[] GetCatalogValueList(Element.Element element)
        {
            if (_InspectionPlanService.Configuration == null)
                return null;

            var key = ExtractAttributeKeyParameter(element);
            if (!key.HasValue)
                return null;


            var attributeDefinition = _InspectionPlanService.Configuration.GetDefinition(key.Value) as CatalogAttributeDefinition;
            if (attributeDefinition == null)
                return null;

            var catalog = _InspectionPlanService.Catalogs?[attributeDefinition.Catalog];
            if (catalog == null)
                return null;

            // Each entry is wrapped together with the configured catalog attribute columns, which
            // GetCatalogEntry later uses to match descriptions back to entries.
            var result = catalog.CatalogEntries.Select(entry => new CatalogEntryDescription(entry, _InspectionPlanService.Configuration.CatalogAttributes)).Cast<object>().ToArray();
            return !result.IsEmpty() ? result : null;
        }

        /// <summary>
        /// For the measured-value key, the list comes from the value catalog of the first bound
        /// characteristic. Any other key is handled like a measurement attribute by
        /// GetCatalogValueList.
        /// </summary>
        private object[] GetValueValueList(Element.Element element)
        { 
            if (element == null)
                return null;

            var key = ExtractAttributeKeyParameter(element);
            if (!key.HasValue)
                return null;

            if (key.Value == MeasuredValueKey)
            {
                // Only attributive characteristics get a list here. A missing characteristic also
                // fails this comparison and returns null.
                var characteristic = _DataBindingService.GetEntities(element)?.FirstOrDefault();
                if (characteristic?.GetCharacteristicType() != WellKnownCatalogEntries.Characteristic.Type.Attributive)
                    return null;

                var catalogUuid = characteristic.GetMeasurementValueCatalogUuid();
                var catalog = _InspectionPlanService.Catalogs?[catalogUuid ?? Guid.Empty];
                if (catalog == null)
                    return null;

                // Unlike GetCatalogValueList, an empty catalog here yields an empty array rather
                // than null.
                return catalog.CatalogEntries.Select(entry => new CatalogEntryDescription(entry, _InspectionPlanService.Configuration?.CatalogAttributes)).Cast<object>().ToArray();
            }

            return GetCatalogValueList(element);
        }


        /// <summary>
        /// Reads the requested attribute of the current measurement for the element's parent part.
        /// It returns null when there is no page, no key, input is not allowed, no current
        /// measurement or no parent part.
        /// </summary>
        private object GetMeasurementSystemVariableValue(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
        {
            var element = context.ExtractElement();
            if (element?.Page == null || key == null)
                return null;

            if (!_EditMeasurementService.IsMeasurementInputAllowed(element))
                return null;

            object value = null;
            var measurement = _MeasurementService.GetCurrentMeasurement(element);
            if (measurement != null)
            {
                var partUuid = element.GetParentPartUuid(_InspectionPlanService, _MeasurementService);
                if (partUuid.HasValue)
                    value = measurement.GetMeasurementAttribute((ushort)key, partUuid.Value);
            }

            // if we have a catalog entry we need to create an entry description
            if (value is CatalogEntry entry)
                value = new CatalogEntryDescription(entry, _InspectionPlanService.Configuration?.CatalogAttributes);

            return value;
        }

        /// <summary>
        /// Finds which attribute key a writable element is bound to. It parses the element's
        /// primary variable expression against the report's system information and takes the first
        /// argument. The key is returned only when the configuration defines it. Elements off a
        /// page and elements that are not IWritableSystemVarConnectedElement give null.
        /// </summary>
        private ushort? ExtractAttributeKeyParameter(Element.Element element)
        {
            if (element?.Page == null || !(element is IWritableSystemVarConnectedElement descriptor))
                return null;

            if (Zenlelio.WELVIREL.Globals.SystemExpressions.SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments(
                descriptor.PrimaryVariable,
                element.Page.Report.SystemInformation,
                false,
                out string name,
                out object[] args) != null &&
                args.Length > 0)
            {
                // Convert.ToUInt16 throws OverflowException when the first argument lies outside 0
                // to 65535.
                return _InspectionPlanService.Configuration?.GetDefinition(Convert.ToUInt16(args[0]))?.Key;
            }

            return null;
        }
        /// <summary>
        /// Delegates to the edit service with the key taken from the element's own expression, not
        /// from a runtime argument. That key may be null.
        /// </summary>
        private void SetMeasurementSystemVariableValue(SystemVar variable, Element.Element element, object value)
        {
            _EditMeasurementService.SetMeasurementAttribute(element, ExtractAttributeKeyParameter(element), value);
        }

        /// <summary>
        /// A write needs a page, a key with a configured definition, allowed input, a current
        /// measurement, and within that measurement an entry for the element's parent part. Each
        /// failed condition returns false before the later lookups run.
        /// </summary>
        private bool CanSetMeasurementAttribute(Element.Element element, ushort? key)
        {
            if (element?.Page == null)
                return false;

            if (!key.HasValue)
                return false;

            if (_InspectionPlanService.Configuration?.GetDefinition(key.Value) == null)
                return false;

            if (!_EditMeasurementService.IsMeasurementInputAllowed(element))
                return false;

            var measurement = _MeasurementService.GetCurrentMeasurement(element);
            if (measurement != null)
            {
                var partUuid = element.GetParentPartUuid(_InspectionPlanService, _MeasurementService);
                if (partUuid.HasValue)
                    return measurement.Measurements.Any(m => m.PartUUID == partUuid.Value);
            }

            return false;
        }

        /// <summary>
        /// Uses the same expression-derived key that SetMeasurementSystemVariableValue will write
        /// with, so the check and the write agree.
        /// </summary>
        private bool CanWriteMeasurementSystemVariableValue(SystemVar variable, Element.Element element)
        {
            return CanSetMeasurementAttribute(element, ExtractAttributeKeyParameter(element));
        }

        /// <summary>
        /// Reads a value attribute of the current measurement for the first characteristic bound to
        /// the element. Null is returned on any missing page, key, permission, characteristic or
        /// measurement.
        /// </summary>
        private object GetMeasurementValueSystemVariableValue(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
        {
            var element = context.ExtractElement();
            if (element?.Page == null || key == null)
                return null;

            if (!_EditMeasurementService.IsMeasurementInputAllowed(element))
                return null;

            var characteristic = _DataBindingService.GetEntities(element)?.FirstOrDefault();
            if (characteristic == null)
                return null;

            var measurement = _MeasurementService.GetCurrentMeasurement(element);
            if (measurement == null)
                return null;

            object value = measurement.GetValueAttribute((ushort)key, characteristic.Uuid);

            // For an attributive characteristic's measured value, a stored 2 becomes the
            // description of catalog entry 2 when that entry exists. Otherwise the raw value
            // passes through.
            value = ConvertCatalogIndexToCatalogEntryForAttributiveCharacteristics(element, Convert.ToUInt16(key), value);

            return value;
        }

        /// <summary>
        /// Maps the definition's field type onto the expression type system. A null definition
        /// gives Other. A field type outside the four handled ones throws
        /// InvalidOperationException.
        /// </summary>
        private static SystemVarDataType ConvertDefinitionTypeToSystemVarType(AbstractAttributeDefinition definition)
        {
            if (definition == null)
                return SystemVarDataType.Other;

            var type = definition.GetFieldType();
            switch (type)
            {
                case FieldType.String:
                    return SystemVarDataType.String;
                case FieldType.Integer:
                    return SystemVarDataType.Integer;
                case FieldType.Double:
                    return SystemVarDataType.Double;
                case FieldType.DateTime:
                    return SystemVarDataType.DateTime;
            }

            throw new InvalidOperationException($"Unknown field type: {type}");
        }

        /// <summary>
        /// The return type depends on a single key argument. Zero or several arguments, or an
        /// argument that is not an int, give Other.
        /// </summary>
        private SystemVarDataType GetAttributeType(SystemVar variable, CallingContext context, object[] arguments)
        {
            if (arguments == null ||
                arguments.Length != 1)
            {
                return SystemVarDataType.Other;
            }

            ushort? key = arguments[0] is int ? (ushort?)(int)arguments[0] : null;
            return GetAttributeType(key);
        }

        /// <summary>
        /// Position is always typed as Integer, whatever the arguments.
        /// </summary>
        private SystemVarDataType GetMeasurementPositionType(SystemVar variable, CallingContext context, object[] arguments)
        {
            return SystemVarDataType.Integer;
        }

        /// <summary>
        /// A key without a configured definition reaches the conversion as null and ends up as
        /// Other.
        /// </summary>
        private SystemVarDataType GetAttributeType(ushort? key)
        {
            if (key == null)
                return SystemVarDataType.Other;

            return ConvertDefinitionTypeToSystemVarType(_InspectionPlanService.Configuration?.GetDefinition(key.Value));
        }

        /// <summary>
        /// Writes a value attribute of the current measurement for the first bound characteristic,
        /// using the key from the element's expression. Every failed precondition returns silently
        /// without writing.
        /// </summary>
        private void SetMeasurementValueSystemVariableValue(SystemVar variable, Element.Element element, object value)
        {
            if (element.Page == null)
                return;

            // Do not write to master master
            if (!_EditMeasurementService.IsMeasurementInputAllowed(element))
                return;

            var measurement = _MeasurementService.GetCurrentMeasurement(element);
            if (measurement == null)
                return;

            var characteristic = _DataBindingService.GetEntities(element)?.FirstOrDefault();
            if (characteristic == null)
                return;

            var key = ExtractAttributeKeyParameter(element);
            if (!key.HasValue)
                return;

            // For the measured value, the typed number may be a deviation as displayed. The latest
            // measurement of the characteristic's parent part is used to turn it back into an
            // absolute value before storing.
            if (key == MeasuredValueKey)
            {
                var part = _InspectionPlanService.GetParentPart(characteristic);
                var latestMeasurement = measurement.Measurements.LastOrDefault(m => m.PartUUID == part.Uuid);
                if (latestMeasurement != null)
                    value = UndoReferenceMeasurementValueChanges(element, latestMeasurement.UUID, characteristic, (double?)GetTypedValue(element, key.Value, value));
            }

            // Typing happens here for every key, so a badly formatted input surfaces as an
            // exception from the Convert calls or from the catalog lookups in GetTypedValue.
            measurement.SetValue(key.Value, characteristic, GetTypedValue(element, key.Value, value));
        }

        /// <summary>
        /// A measurement uses the difference to the referenced measurement as it's value. The same difference has to be applied to the typed in value
        /// inside the tree, so that we do not change the displayed diff even on different measurements.
        /// With the given value we should be able to calculate the MeasuredValue. Therefore we need the measurement for which we enter the value and the
        /// Solved" characteristic.
        /// </summary>
        /// <param name="dataBindingSource"></param>
        /// <param name="measurementUuid"></param>
        /// <param name="characteristic"></param>
        /// <param name="value">Is value from value-controll or other systemvars. Might include the Diff to a reference measurement (independent lik the value control if it is active)</param>
        /// <returns></returns>
        private double? UndoReferenceMeasurementValueChanges(IDataBindingSource dataBindingSource, Guid measurementUuid, IInspectionPlanEntity characteristic, double? value)
        {
            // bail out, if nothing was typed in
            if (!value.HasValue || characteristic == null)
                return value;

            // Deviation settings come from the search criteria resolved for this source's
            // selector.
            var searchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(dataBindingSource.SearchCriteriaSelector);

            // bail out, if this feature is not activated
            if (searchCriteria?.ShowDeviationsSettings == null || !searchCriteria.ShowDeviationsSettings.IsActive)
                return value;

            // Reference mode uses the average of the non-null reference values for this
            // characteristic. Example: values 10.0, null and 12.0 average to 11.0, so a typed 0.5
            // is stored as 11.5. If every reference value is null, null is returned and the typed
            // value is dropped. If the characteristic has no entry, the typed value is kept.
            if (searchCriteria.ShowDeviationsSettings.ShowDeviationsMode == ShowDeviationsMode.DeviationFromReferenceMeasurement)
            {
                var allMeasurements = _MeasurementService.GetAllMeasurements(dataBindingSource);
                if (allMeasurements == null)
                    return value;

                var values = ReferenceMeasurement.CalculateReferenceMeasurementValues(_InspectionPlanService, allMeasurements, searchCriteria.PrimaryMeasurementKeySettings?.PrimaryMeasurementKey);
                if (values != null && values.TryGetValue(characteristic.Uuid, out IList<double?> charValue))
                {
                    var valueArray = charValue.Where(v => v.HasValue).Select(v => v.Value).ToArray();
                    if (valueArray.Length == 0)
                        return null;

                    var refMeasurementValue = valueArray.Average();
                    return value + refMeasurementValue;
                }
            }
            else if (searchCriteria.ShowDeviationsSettings.ShowDeviationsMode == ShowDeviationsMode.DeviationFromNominalValue)
            {
                // Nominal mode takes the characteristic as valid at the measurement's time and
                // adds its nominal. Example: a typed -0.2 against a nominal of 25.0 becomes 24.8.
                // Without a time or a nominal, the typed value is kept.
                var measurementTime = _MeasurementService[measurementUuid]?.Time;
                if (measurementTime != null)
                {
                    var inspectionPlanEntity = characteristic[measurementTime.Value];

                    var nominal = inspectionPlanEntity?.GetNominal();
                    if (nominal != null)
                    {
                        return value + nominal;
                    }
                }
            }

            // everything else returns typed in value
            return value;
        }

        /// <summary>
        /// A value write needs a page, allowed input, a current measurement and exactly one bound
        /// entity. The current measurement must also contain an entry for the part that is the
        /// common parent of that characteristic's path.
        /// </summary>
        private bool CanWriteMeasurementValueSystemVariableValue(SystemVar variable, Element.Element element)
        {
            if (element.Page == null)
                return false;

            // Do not write calculated values
            if (!_EditMeasurementService.IsMeasurementInputAllowed(element))
                return false;

            var measurement = _MeasurementService.GetCurrentMeasurement(element);
            if (measurement == null)
                return false;

            var entities = _DataBindingService.GetEntities(element);
            if (entities.Count != 1)
                return false;

            var characteristic = entities[0];
            var part = _InspectionPlanService.GetEntity(new[] { characteristic.Path }.FindCommonParentPart());
            if (part != null && measurement.Measurements.Any(m => m.PartUUID == part.Uuid))
                return true;

            return false;
        }

        /// <summary>
        /// Resolves user input to an entry of the given catalog. A non-blank string must equal an
        /// entry's description over the catalog columns, and any other value must convert to a
        /// short index of an existing entry. A blank string or a null catalog yields null. An
        /// unmatched string or index throws ArgumentException with a localized message.
        /// </summary>
        private static CatalogEntry GetCatalogEntry(Catalog catalog, AttributeDefinition[] catalogColumns, object value)
        {
            if (catalog == null)
                return null;

            if (value is string stringValue)
            {
                if (stringValue.Trim().Length > 0)
                {
                    var catalogEntry = catalog.CatalogEntries.FirstOrDefault(entry => stringValue == entry.GetDescription(catalogColumns));
                    if (catalogEntry != null)
                        return catalogEntry;

                    throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidCatalogueValue", stringValue, catalog.Name));
                }
            }
            else
            {
                if (!TryConvert.ToInt16(value, out var catalogIndex) || catalog[catalogIndex] == null)
                    throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidCatalogueEntryIndex", catalogIndex, catalog.Name));

                return catalog[catalogIndex];
            }

            return null;
        }

        /// <summary>
        /// Converts raw input into the stored type of the attribute, and an unknown key throws
        /// ArgumentException. Catalog conversion for the measured value runs first, so an
        /// attributive entry is already a number before the type switch.
        /// </summary>
        private object GetTypedValue(IDataBindingSource dataBindingSource, ushort key, object value)
        {
            var attribute = _InspectionPlanService.Configuration?.GetDefinition(key);
            if (attribute == null)
                throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidAttributeKey", key));

            value = ConvertCatalogEntryToCatalogIndexForAttributiveCharacteristics(dataBindingSource, key, value);

            if (attribute is AttributeDefinition attr)
            {
                if (value == null)
                    return null;

                if (value is string s && string.IsNullOrEmpty(s))
                    return null;

                // Null or an empty string has already returned null above, which clears the value.
                // A type not covered by this switch falls through to null as well.
                switch (attr.Type)
                {
                    case AttributeType.AlphaNumeric:
                        return Convert.ToString(value);
                    case AttributeType.DateTime:
                        // The ticks are kept and only the kind is set to Local, so the clock time
                        // is not shifted.
                        var dateTime = Convert.ToDateTime(value);
                        return new DateTime(dateTime.Ticks, DateTimeKind.Local);
                    case AttributeType.Float:
                        return Convert.ToDouble(value);
                    case AttributeType.Integer:
                        return Convert.ToInt32(value);
                }
            }
            else if (value is CatalogEntryDescription entryDescription)
                return entryDescription.Entry;
            else
                return GetCatalogEntry(_InspectionPlanService.Catalogs?[((CatalogAttributeDefinition)attribute).Catalog], _InspectionPlanService.Configuration?.CatalogAttributes, value);

            // Reached only when an AttributeDefinition's type matches none of the switch cases.
            return null;
        }

        /// <summary>
        /// Write-side conversion for the measured value only. An entry description becomes its
        /// entry key as a double, whatever the characteristic type. Otherwise, for an attributive
        /// characteristic with a value catalog, a description string or index is looked up and
        /// replaced by the entry key. Other keys and non-attributive characteristics pass through
        /// unchanged.
        /// </summary>
        private object ConvertCatalogEntryToCatalogIndexForAttributiveCharacteristics(IDataBindingSource dataBindingSource, ushort key, object value)
        {
            if (key != MeasuredValueKey)
                return value;

            if (value is CatalogEntryDescription entryDescription)
                return Convert.ToDouble(entryDescription.Entry.Key);

            if (dataBindingSource == null)
                return value;

            IInspectionPlanEntity characteristic = _DataBindingService.GetEntities(dataBindingSource)?.FirstOrDefault();
            if (characteristic == null || characteristic.GetCharacteristicType() != WellKnownCatalogEntries.Characteristic.Type.Attributive)
                return value;

            Guid? catalogUuid = characteristic.GetMeasurementValueCatalogUuid();
            if (!catalogUuid.HasValue)
                return value;

            var catalog = _InspectionPlanService.Catalogs?[catalogUuid.Value];
            // GetCatalogEntry throws for an unmatched string or index, which aborts the write. A
            // blank string returns null, so the value stays as it is.
            var entry = GetCatalogEntry(catalog, _InspectionPlanService.Configuration?.CatalogAttributes, value);
            if (entry != null)
                return Convert.ToDouble(entry.Key);

            return value;
        }

        /// <summary>
        /// Read-side counterpart of the conversion above. An index stored for an attributive
        /// characteristic's measured value becomes an entry description, and anything that is not a
        /// valid index is returned unchanged.
        /// </summary>
        private object ConvertCatalogIndexToCatalogEntryForAttributiveCharacteristics(IDataBindingSource dataBindingSource, ushort key, object value)
        {
            if (key != MeasuredValueKey)
                return value;

            IInspectionPlanEntity characteristic = _DataBindingService.GetEntities(dataBindingSource)?.FirstOrDefault();
            if (characteristic == null || characteristic.GetCharacteristicType() != WellKnownCatalogEntries.Characteristic.Type.Attributive)
                return value;

            Guid? catalogUuid = characteristic.GetMeasurementValueCatalogUuid();
            if (!catalogUuid.HasValue)
                return value;

            var catalog = _InspectionPlanService.Catalogs?[catalogUuid.Value];

            if (!TryConvert.ToInt16(value, out var catalogIndex) || catalog?[catalogIndex] == null)

                return value;

            return new CatalogEntryDescription(catalog[catalogIndex], _InspectionPlanService.Configuration?.CatalogAttributes);
        }

        /// <summary>
        /// Writable parameter variable that also holds a can-write callback and raises its changed
        /// notification whenever the edit service reports a new measurement selection.
        /// </summary>
        private class EditableMeasurementSystemVar : WritableParameterSystemVar
        {
            public EditableMeasurementSystemVar(IEditMeasurementService meas, string name, string title, SystemVarMeasurementDataType requestMeasurementDataType, Action<SystemVar, Element.Element, object> setValueHandler, Func<SystemVar, Element.Element, bool> canWriteHandler, Func<SystemVar, CallingContext, object[], SystemVarDataType> returnTypeHandler, RawDataOptions rawDataOptions = null, Func<SystemVar, object[], string> descriptionTextHandler = null, Func<SystemVar, Element.Element, int, SystemVarSampleValue[]> sampleCreationHandler = null)
                : base(name, ReportingSystemVarCategories.DataProvider, title, requestMeasurementDataType, setValueHandler, returnTypeHandler, rawDataOptions, descriptionTextHandler, sampleCreationHandler)
            {
                CanWriteHandler = canWriteHandler;
                // Subscribes once per instance at construction, and the handler ignores the event
                // arguments and only calls OnChanged.
                meas.SelectedMeasurementUuidsChanged += (s, e) => OnChanged();
            }
        }

    }
}
