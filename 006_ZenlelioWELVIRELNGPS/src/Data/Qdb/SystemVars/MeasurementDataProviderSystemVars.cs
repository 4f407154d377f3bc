/*
 * Builds the measurement system variables of the data-provider category and evaluates them for the
 * element found in each calling context. GetSystemVars registers part-name and part-path variables
 * in several overloads, plus an attributive measured-value variable when the plan configuration
 * defines the measured-value attribute, and binds each one to a private callback. The name and
 * path callbacks fetch measurement groups by index, resolve each measurement's part through the
 * inspection plan service, and project either the name or the path depending on the variable's
 * Tag. The attributive callback reads the measured value through the attribute and catalog lookup
 * chain, then maps it to a catalog entry by class limit or by entry key. Exceptions raised during
 * lookups are swallowed and produce null or empty results.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using InspectionPlanService;
    using DataBindingService;
    using MeasurementService;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    public class MeasurementDataProviderSystemVars
    {
        private readonly IInspectionPlanService _InspectionPlanService;

        private readonly IDataBindingService _DataBindingService;

        private readonly IMeasurementService _MeasurementService;

        /// <summary>
        /// Rejects null services up front, so the callbacks can use all three fields without
        /// checking them.
        /// </summary>
        public MeasurementDataProviderSystemVars(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException("inspectionPlanService");
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
            _MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");
        }

        /// <summary>
        /// Returns the measurement sub-category together with the collection. The collection is
        /// rebuilt on every call, and the attributive variable is present only if the configuration
        /// is available when this method is called.
        /// </summary>
        public (SystemVarCategory Category, ISystemVarCollection SystemVars) GetSystemVars()
        {
            // Index-taking overload of the part name. Its callback receives the optional index and
            // hands it on to GetMeasurementsByIndex unchanged.
            var systemVarMeasurementPartName = ParameterSystemVarBuilder.BuildUnknown<int?>(new NGPS.SystemVariables.DataProviderSystemVar("Qdb.Measurement.Part.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Name"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Name", CategoryGroup = SystemVarOrderAttribute.Priority0 }, (ParameterSystemVarCallbackHandler<object, int?>)GetMeasurementPartPathAndName, ResourceHelper.Get<DataProvider>("Qdb.MeasurementIndex.ParameterDesc"));
            // Marked as the default overload among the same-named entries registered below.
            systemVarMeasurementPartName.IsDefaultOverload = true;
            // An omitted index argument arrives as -1 rather than null, so this overload never
            // takes the null-index path used by the parameterless overload.
            systemVarMeasurementPartName.ParameterInfos[0].SetDefaultValue(-1);

            // Same as the name variable, but Tag "Path" makes GetMeasurementPartPathAndNameList
            // return full paths instead of names.
            var systemVarMeasurementPartPath = ParameterSystemVarBuilder.BuildUnknown<int?>(new NGPS.SystemVariables.DataProviderSystemVar("Qdb.Measurement.Part.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Path"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Path", CategoryGroup = SystemVarOrderAttribute.Priority0 }, (ParameterSystemVarCallbackHandler<object, int?>)GetMeasurementPartPathAndName, ResourceHelper.Get<DataProvider>("Qdb.MeasurementIndex.ParameterDesc"));
            systemVarMeasurementPartPath.IsDefaultOverload = true;
            systemVarMeasurementPartPath.ParameterInfos[0].SetDefaultValue(-1);

            // Holds the parameterless name and path overloads, which pass a null index, then the
            // two index-taking ones built above, then four legacy "Deprecated." variables that
            // return a joined string. In every entry the Tag string alone chooses name or path
            // output.
            var systemVars = new SystemVarCollection
                             {
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Qdb.Measurement.Part.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Name"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Name", CategoryGroup = SystemVarOrderAttribute.Priority0 }, (ParameterSystemVarCallbackHandler<object>)GetMeasurementPartPathAndName),
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Qdb.Measurement.Part.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Path"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Path", CategoryGroup = SystemVarOrderAttribute.Priority0 }, (ParameterSystemVarCallbackHandler<object>)GetMeasurementPartPathAndName),
                                 systemVarMeasurementPartName,
                                 systemVarMeasurementPartPath,
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.Measurement.Part.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Name"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Name", IsLegacySystemVar = true }, (ParameterSystemVarCallbackHandler<string>)GetMeasurementPartPathAndNameString),
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.Measurement.Part.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Name"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Name", IsLegacySystemVar = true }, (ParameterSystemVarCallbackHandler<string, int?>)GetMeasurementPartPathAndNameString, ResourceHelper.Get<DataProvider>("Qdb.MeasurementIndex.ParameterDesc")),
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.Measurement.Part.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Path"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Path", IsLegacySystemVar = true }, (ParameterSystemVarCallbackHandler<string>)GetMeasurementPartPathAndNameString),
                                 ParameterSystemVarBuilder.Build(new NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.Measurement.Part.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Measurement.Part.Path"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { Tag = "Path", IsLegacySystemVar = true }, (ParameterSystemVarCallbackHandler<string, int?>)GetMeasurementPartPathAndNameString, ResourceHelper.Get<DataProvider>("Qdb.MeasurementIndex.ParameterDesc")),
                             };

            // If Configuration is null, or it has no value attribute with the measured-value key,
            // the attributive variable is not registered at all.
            var measurementAttributes = _InspectionPlanService.Configuration?.ValueAttributes.FirstOrDefault(d => d.Key == WellKnownKeys.Value.MeasuredValue);
            if (measurementAttributes != null)
            {
                var measurementAttributiveValue = ParameterSystemVarBuilder.BuildUnknown<int?>(new NGPS.SystemVariables.DataProviderSystemVar("Qdb.Measurement.1.Attributive", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Variable_AttributiveValue"), Implementation.SystemVarMeasurementDataType.MeasurementValues) { CategoryGroup = SystemVarOrderAttribute.Priority3000 }, (ParameterSystemVarCallbackHandler<object, int?>)GetAttributiveMeasurementValue, ResourceHelper.Get(typeof(LimitUsageSystemVars), "LimitUsage.Param.index.Descr"));
                // GetAttributiveMeasurementValue requires the Tag to be this AttributeDefinition
                // and returns null for any other Tag, so this assignment must not be dropped.
                measurementAttributiveValue.Tag = measurementAttributes;
                // As with the part variables, an omitted index defaults to -1. This keeps the
                // index non-null, which GetAttributiveMeasurementValue requires.
                measurementAttributiveValue.ParameterInfos[0].SetDefaultValue(-1);

                systemVars.Add(measurementAttributiveValue);
            }

            return (Implementation.ReportingSystemVarSubCategories.Measurement, systemVars);
        }
        /// <summary>
        /// Parameterless overload: forwards a null index to the indexed overload.
        /// </summary>
        private object GetMeasurementPartPathAndName(SystemVar variable, CallingContext context)
        {
            return this.GetMeasurementPartPathAndName(variable, context, null);
        }
        private object GetMeasurementPartPathAndName(
                                                    SystemVar variable,
                                                    CallingContext context, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? index)
        {
            // Materialised once so that PrepareIndexedResult and IsSingle both see the same
            // evaluated sequence.
            var result = this.GetMeasurementPartPathAndNameList(variable, context, index).ToList();

            return SharedSystemVarsOperations.PrepareIndexedResult(result, result.IsSingle());
        }

        /// <summary>
        /// Legacy overload used by the deprecated variables: forwards a null index to the
        /// string-returning overload.
        /// </summary>
        [Obsolete("This method is used by deprecated system variable and should not be used!")]
        private string GetMeasurementPartPathAndNameString(SystemVar variable, CallingContext context)
        {
            return this.GetMeasurementPartPathAndNameString(variable, context, null);
        }

        /// <summary>
        /// Legacy form of the name/path result: one display string instead of an indexed result.
        /// </summary>
        [Obsolete("This method is used by deprecated system variable and should not be used!")]
        private string GetMeasurementPartPathAndNameString(
                                                    SystemVar variable,
                                                    CallingContext context, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? index)
        {
            List<string> measurementPartPathAndNameList = this.GetMeasurementPartPathAndNameList(variable, context, index).ToList();
            // Joins at most four entries using the current UI culture's list separator. For
            // example, six parts A to F with ";" as separator produce "A;B;C;D" here.
            var returnString = string.Join(global::System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator, measurementPartPathAndNameList.Take(4));
            // An ellipsis is appended only when entries were cut off. Four entries give "A;B;C;D",
            // and five or more give "A;B;C;D;...".
            if (measurementPartPathAndNameList.Count > 4)
            {
                returnString += global::System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator + "...";
            }

            return returnString;
        }

        /// <summary>
        /// Collects the distinct parts of all measurements selected by index and returns their
        /// names or paths. An unknown Tag, a missing element, no data or any exception all yield an
        /// empty sequence.
        /// </summary>
        private IEnumerable<string> GetMeasurementPartPathAndNameList(SystemVar variable, CallingContext context, int? index)
        {
            // Without an element in the calling context there is nothing to look up.
            var element = NGPS.SystemVariables.CallingContextHelper.ExtractElement(context);
            if (element == null)
            {
                return Enumerable.Empty<string>();
            }

            try
            {
                // Covers both a null collection and an empty one.
                var measurementGroups = _MeasurementService.GetMeasurementsByIndex(element, index);
                if (measurementGroups == null || measurementGroups.Count == 0)
                {
                    return Enumerable.Empty<string>();
                }

                // The HashSet keeps a part that appears in several measurements only once.
                // FilterNull drops UUIDs for which the plan has no entity. HashSet enumeration
                // order is unspecified, so the output need not follow measurement order.
                var parts = new HashSet<IInspectionPlanEntity>();
                foreach (var measurementGroup in measurementGroups)
                {
                    parts.UnionWith(measurementGroup.Select(m => _InspectionPlanService.GetEntity(m.PartUUID)).FilterNull());
                }

                var result = new List<string>();
                // The Tag set at registration picks the projection. Any value other than "Name" or
                // "Path" leaves the list empty.
                switch (variable.Tag as string)
                {
                    case "Name":
                        // "Name" takes the Name of each part's path, while "Path" below uses the
                        // path's full string form.
                        result = parts.Select((part) => part.Path.Name).ToList();
                        break;
                    case "Path":
                        result = parts.Select((part) => part.Path.ToString()).ToList();
                        break;
                }

                return result;
            }
            catch
            {
                // ignored
            }

            // Reached only after an exception in the try block, which is treated the same as
            // having no data.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns the measured value as a catalog entry description, or null. It needs an element,
        /// a non-null index and an AttributeDefinition Tag, all of which the registration in
        /// GetSystemVars supplies.
        /// </summary>
        private object GetAttributiveMeasurementValue(
                                                SystemVar variable,
                                                CallingContext context, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? index)
        {
            // The pattern matches also bind the element, the index (as setting) and the definition
            // in one step. If any of them is missing, the method returns null.
            if (NGPS.SystemVariables.CallingContextHelper.ExtractElement(context) is not { } element || index is not { } setting || variable.Tag is not AttributeDefinition attributeDefinition)
            {
                return null;
            }

            // Reads the attribute with the definition's key at the given index, without a catalog
            // key. The result is null, a single object or an array, as
            // GetMeasurementSystemVarByAttributeType decides.
            var attribute = this.GetMeasurementSystemVar(context, attributeDefinition.Key, setting);

            // Skip further evaluation if the determined attribute is a catalog entry, since that is what we are looking
            // for here anyway...
            if (attribute is CatalogEntryDescription)
            {
                return attribute;
            }

            // An array from several measurements, or any non-double value, becomes null here, and
            // the check below then returns null.
            var value = attribute as double?;

            // Also needs the first entity bound to the element, and only the measured-value key is
            // mapped further.
            if (!value.HasValue || !(_DataBindingService.GetEntities(element, false).FirstOrDefault() is { } entity) || attributeDefinition.Key != WellKnownKeys.Value.MeasuredValue)
            {
                return null;
            }

            // Needs both a measurement catalog UUID on the entity and a matching entry in that
            // catalog.
            if (entity.GetMeasurementValueCatalogUuid() is { } uuid && GetCatalogEntryForValue(uuid, value.Value, entity, out var catalogEntryDescription))
            {
                return catalogEntryDescription;
            }

            return null;
        }

        /// <summary>
        /// Resolves a number to a catalog entry in two passes: first the class limits of the
        /// entries, then, for attributive characteristics, the value used as entry key. For
        /// example, 2.0 that lies in no class limit maps to catalog entry 2. The out value is
        /// non-null exactly when true is returned.
        /// </summary>
        private bool GetCatalogEntryForValue(Guid measCatalogueUuid, double value, IInspectionPlanEntity entity, out object catalogEntryDescription)
        {
            // A null Catalogs collection or an unknown catalog UUID skips both passes and returns
            // false.
            if (_InspectionPlanService.Catalogs?[measCatalogueUuid] is { } measSelectCatalog)
            {
                // Check defined limits.
                foreach (var measSelectCatalogEntry in measSelectCatalog.CatalogEntries)
                {
                    // Entries without a class limit are skipped. The first entry whose limit
                    // contains the value wins, so overlapping limits are resolved in catalog
                    // order.
                    var measSelectClassLimit = InspectionPlanEntityHelper.GetClassLimit(measSelectCatalogEntry);

                    if (measSelectClassLimit != null && measSelectClassLimit.Contains(value))
                    {
                        catalogEntryDescription = new CatalogEntryDescription(measSelectCatalogEntry, _InspectionPlanService.Configuration?.CatalogAttributes);
                        return true;
                    }
                }

                // No limit found, maybe the value is the value of a catalog entry.
                if (entity.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Attributive
                    && TryConvert.ToInt16(value, out var measValShort)
                    && measSelectCatalog[measValShort] is { } catalogEntry)
                {
                    // Reached only when no limit matched, the characteristic is attributive, the
                    // value converts to Int16 and the catalog has that key.
                    catalogEntryDescription = new CatalogEntryDescription(catalogEntry, _InspectionPlanService.Configuration?.CatalogAttributes);
                    return true;
                }
            }

            // Sets the out value to null whenever no entry was found.
            catalogEntryDescription = null;
            return false;
        }

        /// <summary>
        /// Overload without catalog key: forwards null, so catalog attributes resolve to a whole
        /// entry description.
        /// </summary>
        private object GetMeasurementSystemVar(CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? attributeKey, [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? measurementIndex)
        {
            return this.GetMeasurementSystemVar(context, attributeKey, measurementIndex, null);
        }

        private object GetMeasurementSystemVar(
                                      CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? attributeKey,
                                      [I18NDescription("Qdb.MeasurementIndex.Parameter", typeof(DataProvider))] int? measurementIndex,
                                      [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catalogKey)
        {
            var element = NGPS.SystemVariables.CallingContextHelper.ExtractElement(context);
            // Without an element or an attribute key there is nothing to read.
            if (element == null || !attributeKey.HasValue)
            {
                return null;
            }

            try
            {
                // The key is narrowed to ushort to match the attribute key type. Any exception
                // from the lookup chain, including a failed catalog-key conversion, is swallowed
                // below.
                return this.GetMeasurementSystemVarByAttributeType(element, (ushort)attributeKey.Value, measurementIndex, catalogKey);
            }
            catch
            {
                // ignored
            }

            // Reached only after an exception, which is treated the same as having no result.
            return null;
        }

        private object GetMeasurementSystemVarByAttributeType(Element.Element element, ushort attributeKey, int? measurementIndex, int? catalogKey)
        {
            // Elements without measurement data return null before any index lookup.
            if (!_MeasurementService.ContainsData(element))
            {
                return null;
            }

            // An empty collection passes this check and ends as null through the count switch
            // below.
            var measurementViews = _MeasurementService.GetMeasurementsByIndex(element, measurementIndex);
            if (measurementViews == null)
            {
                return null;
            }

            // The kind of definition chooses the reader. If the configuration is null or the
            // definition has any other type, the list stays empty and null is returned.
            var valueDefinition = this._InspectionPlanService.Configuration?.GetDefinition(attributeKey);
            List<object> systemVars = new();

            if (valueDefinition is AttributeDefinition)
            {
                systemVars = this.GetMeasurementSystemVarFromAttribute(element, attributeKey, measurementViews);
            }
            else if (valueDefinition is CatalogAttributeDefinition)
            {
                systemVars = this.GetMeasurementSystemVarFromCatalog(element, attributeKey, catalogKey, measurementViews);
            }

            // Result shape: no values give null, and exactly one value with an explicit index
            // gives that object. Every other case gives an array, so a null index with one
            // measurement still yields a one-element array.
            switch (systemVars.Count)
            {
                case 0:
                    return null;
                case 1 when measurementIndex != null:
                    return systemVars.First();
                default:
                    return systemVars.ToArray();
            }
        }

        /// <summary>
        /// The entity type registered for the key decides where the value lives. Measurement-type
        /// keys are read per measurement view for the single bound entity, and Value-type keys are
        /// read per measurement view at the parent part UUID.
        /// </summary>
        private List<object> GetMeasurementSystemVarFromAttribute(Element.Element element, ushort attributeKey, IMeasurementViewCollection measurementViews)
        {
            var attributeSystemVars = new List<object>();

            var entityType = _InspectionPlanService.Configuration?.GetTypeForKey(attributeKey);
            if (entityType != null)
            {
                switch (entityType.Value)
                {
                    case Entity.Measurement:
                        var entities = _DataBindingService.GetEntities(element, false);
                        // Only an element bound to exactly one entity is used. Zero or several
                        // bound entities add nothing.
                        var entity = entities.Count == 1 ? entities[0] : null;
                        if (entity != null)
                        {
                            foreach (var measurementView in measurementViews)
                            {
                                var attribute = measurementView.GetValueAttribute(attributeKey, entity.Uuid);
                                // For the measured value of an attributive characteristic, the raw
                                // number is used as a key into the entity's measurement catalog.
                                // For example, 3.0 selects entry 3. When no entry is found, the
                                // raw value is kept.
                                if (attributeKey == WellKnownKeys.Value.MeasuredValue
                                    && entity.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Attributive)
                                {
                                    Guid? measCatalogueUUID = entity.GetMeasurementValueCatalogUuid();
                                    if (measCatalogueUUID != null && attribute != null)
                                    {
                                        // Convert.ToInt16 rounds a double and throws on overflow.
                                        // Such an exception leaves this method and is caught in
                                        // GetMeasurementSystemVar, so the whole lookup returns
                                        // null.
                                        attribute = _InspectionPlanService.Catalogs?[measCatalogueUUID.Value]?[Convert.ToInt16(attribute)] is { } measSelectCatalogEntry
                                                        ? new CatalogEntryDescription(measSelectCatalogEntry, this._InspectionPlanService.Configuration.CatalogAttributes)
                                                        : attribute;
                                    }
                                }

                                // Null attributes are dropped, so the count switch above sees only
                                // present values.
                                AddIfNotNull(attributeSystemVars, attribute);
                            }
                        }

                        break;
                    case Entity.Value:
                        // Value-type attributes are read from the measurement at the parent part's
                        // UUID. If no parent part is found, nothing is added.
                        var inspectionPlanUUID = element.GetParentPartUuid(this._InspectionPlanService, this._MeasurementService);
                        if (inspectionPlanUUID != null)
                        {
                            foreach (var measurementView in measurementViews)
                            {
                                var value = measurementView.GetMeasurementAttribute(attributeKey, inspectionPlanUUID.Value);
                                AddIfNotNull(attributeSystemVars, value);
                            }
                        }

                        break;
                }
            }

            return attributeSystemVars;
        }

        /// <summary>
        /// Keeps null out of the result lists, so the count decisions in
        /// GetMeasurementSystemVarByAttributeType reflect only present values.
        /// </summary>
        private static void AddIfNotNull<T>(ICollection<T> targetList, T newItem)
        {
            if (newItem != null)
            {
                targetList.Add(newItem);
            }
        }

        /// <summary>
        /// Catalog counterpart of GetMeasurementSystemVarFromAttribute. Only attributes that are
        /// catalog entries count. With a catalog key, that attribute of the entry is added, and a
        /// null attribute is skipped. Without one, an entry description is added.
        /// </summary>
        private List<object> GetMeasurementSystemVarFromCatalog(Element.Element element, ushort attributeKey, int? catalogKey, IMeasurementViewCollection measurementViews)
        {
            var attributeSystemVars = new List<object>();

            var entityType = _InspectionPlanService.Configuration?.GetTypeForKey(attributeKey);
            if (entityType != null)
            {
                // Switches on the nullable value itself, which has already been checked for null
                // above.
                switch (entityType)
                {
                    case Entity.Measurement:
                        var entities = _DataBindingService.GetEntities(element, false);
                        // Same single-binding rule as for plain attributes: only an element bound
                        // to exactly one entity is read.
                        var entity = entities.Count == 1 ? entities[0] : null;
                        if (entity != null)
                        {
                            foreach (var measurementView in measurementViews)
                            {
                                if (measurementView.GetValueAttribute(attributeKey, entity.Uuid) is CatalogEntry catalogEntry)
                                {
                                    if (catalogKey != null)
                                    {
                                        AddIfNotNull(attributeSystemVars, catalogEntry.GetAttributeValue((ushort)catalogKey.Value));
                                    }
                                    else
                                    {
                                        attributeSystemVars.Add(new CatalogEntryDescription(catalogEntry, _InspectionPlanService.Configuration.CatalogAttributes));
                                    }
                                }
                            }
                        }

                        break;
                    case Entity.Value:
                        // Same parent part lookup as for plain attributes, but only catalog
                        // entries found there are used.
                        var inspectionPlanUUID = element.GetParentPartUuid(this._InspectionPlanService, this._MeasurementService);
                        if (inspectionPlanUUID != null)
                        {
                            foreach (var measurementView in measurementViews)
                            {
                                if (measurementView.GetMeasurementAttribute(attributeKey, inspectionPlanUUID.Value) is CatalogEntry catalogEntry)
                                {
                                    if (catalogKey != null)
                                    {
                                        AddIfNotNull(attributeSystemVars, catalogEntry.GetAttributeValue((ushort)catalogKey.Value));
                                    }
                                    else
                                    {
                                        attributeSystemVars.Add(new CatalogEntryDescription(catalogEntry, _InspectionPlanService.Configuration.CatalogAttributes));
                                    }
                                }
                            }
                        }

                        break;
                }
            }

            return attributeSystemVars;
        }
    }
}
