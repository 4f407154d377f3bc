/*
 * Resolves system-variable values for a report element from the inspection plan entities that the
 * calling context binds to it. The public entry points pull the element and an
 * ISystemVarDataProvider out of the CallingContext and take the provider's entities. They reduce
 * those entities to a common parent path, then narrow it with a signed level argument and, if
 * asked, with the index of an input of a calculated characteristic. GetSystemVariable finds an
 * attribute definition for a numeric key, using built-in definitions for names and limits when
 * none is configured. It then reads the value from the entity's attributes, from its catalogue
 * entry, or from computed tolerance limits. The remaining public methods build the descriptions
 * and sample calls shown for attribute-based system variables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Element = Zenlelio.WELVIREL.NGPS.Element.Element;
using System.IO;
using Common;
using Zenlelio.WELVIREL.Globals.SystemExpressions;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    using Element = Zenlelio.WELVIREL.NGPS.Element.Element;
    /// <summary>
    /// Holds no state; every method receives the services it needs as parameters, so calls don't
    /// depend on each other's order.
    /// </summary>
    static class SharedSystemVarsOperations
    {
        /// <summary>
        /// Returns one string per resolved path, projecting each path by the variable's Tag: "Name"
        /// gives the last segment, "Path" the full text and "RoundtripPath" the roundtrip form.
        /// Returns null only when the context yields no data provider. Any other tag gives an empty
        /// list. A nonzero level usually collapses the result to a single entry, because
        /// GetPathInformationList returns one path in that case.
        /// </summary>
        public static IEnumerable<string> GetPathAndName(IInspectionPlanService inspectionPlanService, IInstanceResolver instanceResolver,
            SystemVar variable, CallingContext context, int? level)
        {
            ISystemVarDataProvider qdbProvider = CallingContextHelper.ExtractSystemVarDataProvider(instanceResolver, context);
            if (qdbProvider == null)
                return null;
            List<PathInformation> paths = GetPathInformationList(inspectionPlanService, qdbProvider, level).ToList();
            List<string> result = new List<string>();

            // A Tag that isn't a string becomes null here, matches no case and leaves the empty
            // list.
            switch (variable.Tag as string)
            {
                case "Name":
                    result = paths.Select(path => path.Name).ToList();
                    break;
                case "Path":
                    result = paths.Select(path => path.ToString()).ToList();
                    break;
                case "RoundtripPath":
                    result = paths.Select(PathHelper.PathInformation2RoundtripString).ToList();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sorts the provider's entities with the plan service's default comparer, or
        /// InspectionPlanEntityComparer.Default when that is null. It then picks paths by level. A
        /// null or zero level returns every entity path in sorted order, and any other level
        /// returns at most one path.
        /// </summary>
        private static IEnumerable<PathInformation> GetPathInformationList(IInspectionPlanService inspectionPlanService, ISystemVarDataProvider dataProvider, int? level)
        {
            var allDataBindingEntities = dataProvider.GetEntities();
            // Zero or one entities need no ordering, so the sort and the extra list are skipped
            // for them.
            var sorted = allDataBindingEntities.IsSingle() || allDataBindingEntities.IsEmpty() ? allDataBindingEntities : allDataBindingEntities.OrderBy(k => k, inspectionPlanService.DefaultInspectionPlanComparer ?? InspectionPlanEntityComparer.Default).ToList();
            var list = sorted;
            if (list.IsNullOrEmpty())
                return Enumerable.Empty<PathInformation>();
            if (!level.HasValue || level.Value == 0)
                return list.Select(entity => entity.Path);
            // A single entity goes through EvaluateLevelParameter, where a negative level means
            // Parent(|level|), unlike the Parent(|level + 1|) used below for several entities.
            if (list.IsSingle())
            {
                var path = list.First().Path;
                return new[] { EvaluateLevelParameter(path, level) };
            }
            // With several entities the level is applied to their deepest shared parent, not to
            // each path.
            var commonPath = list.Select(e => e.Path).FindCommonParent();

            // Worked numbers: level -1 gives Parent(0) and level -3 gives Parent(2) of the common
            // path.
            if (level.Value < 0)
            {
                return new[] { commonPath.Parent(Math.Abs(level.Value + 1)) };
            }
            // The upper bound is inclusive here, so a level equal to the common path's Count still
            // goes through StartPath, whereas EvaluateLevelParameter requires level < Count.
            if (level.Value > 0 && level.Value <= commonPath.Count)
            {
                return new[] { commonPath.StartPath(level.Value) };
            }

            // A positive level larger than the common path's Count ignores the level and returns
            // all entity paths.
            return list.Select(entity => entity.Path);
        }

        /// <summary>
        /// With onlyFirstElement the first item is returned, or default(T) when values is null or
        /// empty, so a value-type T gives its default rather than null. Otherwise the collection
        /// itself is returned as it stands, including null.
        /// </summary>
        public static object PrepareIndexedResult<T>(IReadOnlyCollection<T> values, bool onlyFirstElement)
        {
            if (onlyFirstElement)
            {
                var enumerable = values;
                return (enumerable ?? Enumerable.Empty<T>()).FirstOrDefault();
            }

            return values;
        }

        /// <summary>
        /// Builds one string describing the common parent of the bound entities, selected by the
        /// variable's Tag. Returns null when the element has no page, when the provider is missing,
        /// or when level is null, so callers must pass a level even if it is 0.
        /// </summary>
        public static string GetCommonPathAndName(IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, IInstanceResolver instanceResolver,
            SystemVar variable, CallingContext context, int? level, int? dependentCharIndex = null, bool legacy = false)
        {
            Element element = CallingContextHelper.ExtractElement(context);
            ISystemVarDataProvider dataProvider = CallingContextHelper.ExtractSystemVarDataProvider(instanceResolver, context);
            if (element?.Page == null || dataProvider == null || !level.HasValue)
                return null;
            string result = null;
            var tag = (string)variable.Tag;
            // GetEntities receives true only for tags beginning with "Part." when legacy is false.
            List<PathInformation> paths = dataProvider.GetEntities(tag.StartsWith("Part.") && !legacy).Select(e => e.Path).ToList();
            PathInformation commonPath = paths.FindCommonParent();

            // Legacy variables reject negative levels and apply the level as a parent step first,
            // adding one step when exactly one path is bound. For example, level 0 with one path
            // gives Parent(1), and level 0 with two paths gives Parent(0).
            if (variable.IsLegacySystemVar)
            {
                if (level.Value < 0)
                {
                    return null;
                }
                var pathLevelElement = paths.Count == 1 ? level.Value + 1 : level.Value;
                commonPath = commonPath.Parent(pathLevelElement);
            }

            // Both candidates come from the same common path; the part one goes through
            // FindCommonParentPart, the characteristic one through FindCommonParent, and each then
            // has the level applied by EvaluateLevelParameter.
            PathInformation partCommonPath = new[] { commonPath }.FindCommonParentPart().EvaluateLevelParameter(level);
            PathInformation charCommonPath = new[] { commonPath }.FindCommonParent().EvaluateLevelParameter(level);
            // With an index, the characteristic path is replaced by that input of a calculated
            // characteristic. PathInformation.Root stands in when it can't be resolved, so the
            // cases below never see null.
            if(dependentCharIndex.HasValue)
            {
                charCommonPath = GetDependentCharacteristic(inspectionPlanService.GetEntity(charCommonPath), inspectionPlanService, dependentCharIndex) ?? PathInformation.Root;
            }

            // For "Part." tags, an assembly analysis in the resulting search criteria together
            // with no resulting data names returns the localized "Assembly" text. This check runs
            // before the switch, so it overrides every "Part." case.
            if (tag.StartsWith("Part.") && searchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(element.Page, element))?.AssemblyAnalysis != null)
            {
                if (element.GetResultingDataNames().DataNames.Count == 0)
                {
                    result = ResourceHelper.Get(typeof(QdbResources), "Assembly");
                    return result;
                }
            }

            // Any tag not listed here returns null.
            switch (tag)
            {
                case "Name":
                    result = commonPath.IsEmpty() ? null : commonPath.Name;
                    break;
                case "Path":
                    result = commonPath.IsEmpty() ? null : commonPath.ToString();
                    break;
                case "Part.Path":
                    result = partCommonPath.ToString();
                    break;
                case "Characteristic.Path":
                    // Null unless the resolved path really is a characteristic, e.g. when the
                    // dependent-index lookup fell back to Root.
                    result = charCommonPath.Type == InspectionPlanEntity.Characteristic ? charCommonPath.ToString() : null;
                    break;
                case "Characteristic.Extension":
                case "Part.Extension":
                    // Path.GetExtension keeps the leading dot, e.g. a name "Housing.v2" gives
                    // ".v2", which the next step trims to "v2". A name without a dot gives an
                    // empty string.
                    result = tag == "Characteristic.Extension" ? Path.GetExtension(charCommonPath.Name) : Path.GetExtension(partCommonPath.Name);
                    if (result?.StartsWith(".") == true)
                        result = result.Substring(1);
                    break;
                case "Characteristic.NameWithoutExtension":
                case "Part.NameWithoutExtension":
                    // The same example name "Housing.v2" gives "Housing" here.
                    result = tag == "Characteristic.NameWithoutExtension" ? Path.GetFileNameWithoutExtension(charCommonPath.Name) : Path.GetFileNameWithoutExtension(partCommonPath.Name);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns null for a null entity. Otherwise the dependent characteristic is chosen first,
        /// then the level is applied, then the resulting path is looked up again through the plan
        /// service. If the index can't be resolved, the null path passes through
        /// EvaluateLevelParameter unchanged into GetEntity.
        /// </summary>
        public static IInspectionPlanEntity EvaluateLevelParameters(IInspectionPlanService inspectionPlanService, IInspectionPlanEntity entity, int? level, int? dependentCharIndex)
        {
            if (entity == null)
            {
                return null;
            }
            PathInformation dependentCharacteristic = dependentCharIndex.HasValue ? GetDependentCharacteristic(entity, inspectionPlanService, dependentCharIndex) : entity.Path;
            return inspectionPlanService.GetEntity(EvaluateLevelParameter(dependentCharacteristic, level));
        }

        /// <summary>
        /// Resolves only for calculated characteristics with a non-negative index. It parses the
        /// formula with a fresh interpreter and picks the input at that position among the
        /// dependent characteristics. An index past the end returns null through
        /// ElementAtOrDefault.
        /// </summary>
        private static PathInformation GetDependentCharacteristic(IInspectionPlanEntity entity, IInspectionPlanLookupService inspectionPlanService, int? index)
        {
            if (entity == null || 
                !index.HasValue || index.Value < 0 ||
                entity.Type != InspectionPlanEntity.Characteristic || 
                !entity.IsCalculatedCharacteristic())
            {
                return null;
            }

            var interpreter = inspectionPlanService.CreateMathInterpreter();
            // Any exception from parsing or from listing dependents is swallowed, and the method
            // returns null as for any other unresolved case.
            try
            {
                interpreter.Parse(entity.GetFormula(), entity.Path);

                return interpreter.GetDependentCharacteristics().ToList().ElementAtOrDefault(index.Value);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the path unchanged when path or level is null. A negative level moves up, e.g.
        /// -2 gives Parent(2). A positive level strictly below path.Count gives StartPath(level).
        /// Level 0, or a level at or above Count, leaves the path as it is.
        /// </summary>
        private static PathInformation EvaluateLevelParameter(this PathInformation path, int? level)
        {
            if (path == null || !level.HasValue)
            {
                return path;
            }
            if (level.Value < 0)
            {
                return path.Parent(Math.Abs(level.Value));
            }
            if (level.Value > 0 && level.Value < path.Count)
            {
                return path.StartPath(level.Value);
            }
            return path;
        }

        /// <summary>
        /// The key selects the attribute, and catKey selects an attribute inside a catalogue entry.
        /// single, which is forced on for legacy variables, takes the first sorted entity instead
        /// of the common parent and drops the level. Returns null when the provider or key is
        /// missing or no entity resolves. It also returns null when the definition is neither
        /// AttributeDefinition nor CatalogAttributeDefinition, which includes an unknown key with
        /// no definition.
        /// </summary>
        public static object GetSystemVariable(IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, ISettingsService settingsService, IInstanceResolver instanceResolver, SystemVar var, CallingContext context, int? key, int? level, int? catKey = null, int? dependentCharIndex = null, bool single = false)
        {
            Element element = CallingContextHelper.ExtractElement(context);
            ISystemVarDataProvider dataBindingProvider = CallingContextHelper.ExtractSystemVarDataProvider(instanceResolver, context);
            if (dataBindingProvider == null || !key.HasValue)
                return null;


            var systemVariableAttributeDefinition = GetSystemVariableAttributeDefinition(inspectionPlanService, (ushort)key.Value);
            var systemVariableInspectionPlanEntity = GetSystemVariableInspectionPlanEntity(inspectionPlanService, searchCriteriaManager, element, 
                systemVariableAttributeDefinition, dataBindingProvider, level, dependentCharIndex, single || var.IsLegacySystemVar);
            if (systemVariableInspectionPlanEntity == null)
            {
                return null;
            }

            // A null definition matches neither pattern and falls through to null.
            switch (systemVariableAttributeDefinition)
            {
                case AttributeDefinition _:
                    return GetSystemVariableFromAttribute(inspectionPlanService, settingsService, systemVariableAttributeDefinition, systemVariableInspectionPlanEntity);
                case CatalogAttributeDefinition _:
                    return GetSystemVariableFromCatalog(key.Value, catKey, systemVariableInspectionPlanEntity);
            }
            return null;
        }

        /// <summary>
        /// With catKey, the value of that attribute of the catalogue entry is returned; without it,
        /// the entry's ToString text. No entry gives null.
        /// </summary>
        private static object GetSystemVariableFromCatalog(int key, int? catKey, IInspectionPlanEntity entity)
        {
            object attributeValue = null;
            CatalogEntry catalogueEntry = entity.GetCatalogueEntry((ushort)key);
            if (catalogueEntry != null)
            {
                attributeValue = catKey != null ? catalogueEntry.GetAttributeValue((ushort)catKey.Value) : catalogueEntry.ToString();
            }
            return attributeValue;
        }

        /// <summary>
        /// Name keys come from the path, not from stored attributes. PartName on the root gives the
        /// model's root display name and on a part gives its name. CharacteristicName gives a name
        /// only on a characteristic; other cases stay null. Other keys read the stored attribute.
        /// </summary>
        private static object GetSystemVariableFromAttribute(IInspectionPlanService inspectionPlanService, ISettingsService settingsService, AbstractAttributeDefinition def, IInspectionPlanEntity entity)
        {
            object systemVariableValue = null;
            switch (def.Key)
            {
                case (ushort)AttributeKey.PartName:
                    if (entity.Path.IsRoot)
                    {
                        systemVariableValue = inspectionPlanService.InspectionPlanModel.GetRootPartDisplayName();
                        break;
                    }
                    if (entity.Path.Type == InspectionPlanEntity.Part)
                    {
                        systemVariableValue = entity.Path.Name;
                    }
                    break;
                case (ushort)AttributeKey.CharacteristicName:
                    if (entity.Path.Type == InspectionPlanEntity.Characteristic)
                    {
                        systemVariableValue = entity.Path.Name;
                    }
                    break;
                case (ushort)AttributeKey.MaterialState:
                    // When the stored value parses as a Guid and a catalogue is found for it, the
                    // catalogue's name is used. Otherwise, including when Catalogs is null, the
                    // raw attribute value is returned.
                    systemVariableValue = (Guid.TryParse(entity[def.Key] as string, out Guid id) ? inspectionPlanService.Catalogs?[id] : null)?.Name ?? entity[def.Key];
                    break;
                default:
                    systemVariableValue = entity[def.Key];
                    // Computed limits are used only when the stored attribute is null or an empty
                    // string. For keys not listed below, that null or empty value is returned as
                    // it is.
                    if (systemVariableValue == null || systemVariableValue as string == string.Empty)
                    {
                        // The provider reads limits from the entity's own attribute values.
                        LimitProvider limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
                        switch (def.Key)
                        {
                            case (ushort)AttributeKey.LowerWarningLimit:
                            case (ushort)AttributeKey.UpperWarningLimit:
                                systemVariableValue = GetLimitValue(settingsService, limitProvider, WellKnownToleranceLimits.WarningLimit, def.Key);
                                break;
                            // Control limits are computed from the Interval limit set.
                            case (ushort)AttributeKey.LowerControlLimit:
                            case (ushort)AttributeKey.UpperControlLimit:
                                systemVariableValue = GetLimitValue(settingsService, limitProvider, WellKnownToleranceLimits.Interval, def.Key);
                                break;
                            case (ushort)AttributeKey.LowerTolerance:
                            case (ushort)AttributeKey.UpperTolerance:
                                systemVariableValue = GetLimitValue(settingsService, limitProvider, WellKnownToleranceLimits.Tolerance, def.Key);
                                break;
                            case (ushort)AttributeKey.LowerScrapLimit:
                            case (ushort)AttributeKey.UpperScrapLimit:
                                systemVariableValue = GetLimitValue(settingsService, limitProvider, WellKnownToleranceLimits.ScrapLimit, def.Key);
                                break;
                        }
                    }
                    break;
            }
            return systemVariableValue;
        }

        /// <summary>
        /// A configured definition always wins. Otherwise, built-in definitions are used for the
        /// two name keys (alphanumeric, length 200) and the warning, control and scrap limits
        /// (float, length 20). Tolerance keys have no fallback, so an unconfigured tolerance key
        /// gives a null definition and GetSystemVariable returns null.
        /// </summary>
        private static AbstractAttributeDefinition GetSystemVariableAttributeDefinition(IInspectionPlanLookupService inspectionPlanService, ushort key)
        {
            AbstractAttributeDefinition definition = inspectionPlanService.Configuration?.GetDefinition(key);

            if (definition != null)
                return definition;

            switch (key)
            {
                case (ushort)AttributeKey.PartName:
                    definition = new AttributeDefinition((ushort)AttributeKey.PartName, "PartName", AttributeType.AlphaNumeric, (ushort)200, true);
                    break;
                case (ushort)AttributeKey.CharacteristicName:
                    definition = new AttributeDefinition((ushort)AttributeKey.CharacteristicName, "CharacteristicName", AttributeType.AlphaNumeric, (ushort)200, true);
                    break;
                case (ushort)AttributeKey.LowerWarningLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.LowerWarningLimit, "LowerWarningLimit", AttributeType.Float, (ushort)20, true);
                    break;
                case (ushort)AttributeKey.UpperWarningLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.UpperWarningLimit, "UpperWarningLimit", AttributeType.Float, (ushort)20, true);
                    break;
                case (ushort)AttributeKey.LowerControlLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.LowerControlLimit, "LowerControlLimit", AttributeType.Float, (ushort)20, true);
                    break;
                case (ushort)AttributeKey.UpperControlLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.UpperControlLimit, "UpperControlLimit", AttributeType.Float, (ushort)20, true);
                    break;
                case (ushort)AttributeKey.LowerScrapLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.LowerScrapLimit, "LowerScrapLimit", AttributeType.Float, (ushort)20, true);
                    break;
                case (ushort)AttributeKey.UpperScrapLimit:
                    definition = new AttributeDefinition((ushort)AttributeKey.UpperScrapLimit, "UpperScrapLimit", AttributeType.Float, (ushort)20, true);
                    break;
            }

            return definition;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so PartName counts as a part key even when
        /// configuration is null.
        /// </summary>
        public static bool IsPartKey(ushort key, Configuration configuration)
        {
            return configuration != null && configuration.IsPartKey(key) || key == (ushort)AttributeKey.PartName;
        }

        /// <summary>
        /// Without configuration this still accepts CharacteristicName and the six warning, control
        /// and scrap limit keys, the same keys that have built-in definitions.
        /// </summary>
        public static bool IsCharacteristicKey(ushort key, Configuration configuration)
        {
            return (configuration != null && configuration.IsCharacteristicKey(key)) || key == (ushort)AttributeKey.CharacteristicName
                                                                                       || key == (ushort)AttributeKey.LowerWarningLimit
                                                                                       || key == (ushort)AttributeKey.UpperWarningLimit
                                                                                       || key == (ushort)AttributeKey.LowerControlLimit
                                                                                       || key == (ushort)AttributeKey.UpperControlLimit
                                                                                       || key == (ushort)AttributeKey.LowerScrapLimit
                                                                                       || key == (ushort)AttributeKey.UpperScrapLimit;
        }

        /// <summary>
        /// partMode is true for part keys and false when the definition is null. The entity is
        /// looked up, moved to its owning part when a part key meets a characteristic, narrowed by
        /// level and dependent index, and finally adjusted by show-deviation settings. Each step
        /// may give null, which is checked before the next.
        /// </summary>
        private static IInspectionPlanEntity GetSystemVariableInspectionPlanEntity(IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, Element element,
            AbstractAttributeDefinition def, ISystemVarDataProvider dataBindingProvider, int? level, int? dependentCharIndex, bool single)
        {
            bool partMode = def != null && IsPartKey(def.Key, inspectionPlanService.Configuration);

            IInspectionPlanEntity entity;
            if (single)
            {
                var allDataBindingEntities = dataBindingProvider.GetEntities();
                // Zero or one entities skip the sort; more are sorted by the same comparer
                // GetPathInformationList uses, and the first is taken.
                entity = allDataBindingEntities.Count <= 1 ? allDataBindingEntities.FirstOrDefault() : allDataBindingEntities.OrderBy(k => k, inspectionPlanService.DefaultInspectionPlanComparer ?? InspectionPlanEntityComparer.Default).FirstOrDefault();
                // Clearing the level makes single mode ignore it, while dependentCharIndex still
                // applies later.
                level = null;
            }
            else
            {
                // Without single, the common parent of the bound paths is used, with part-filtered
                // entities when partMode is set.
                entity = inspectionPlanService.GetEntity(dataBindingProvider.GetEntities(partMode).Select(e => e.Path).FindCommonParent());
            }

            if (entity == null)
            {
                return null;
            }

            // For example, a part attribute evaluated where the common path is a characteristic is
            // read from the part that contains it.
            if (partMode && entity.Type == InspectionPlanEntity.Characteristic)
            {
                entity = inspectionPlanService.GetEntity(entity.Path.ParentPartPath);
            }

            if (entity != null)
            {
                entity = EvaluateLevelParameters(inspectionPlanService, entity, level, dependentCharIndex);
            }
            if (entity != null)
            {
                entity = ApplyShowDeviationSettingsToEntity(searchCriteriaManager, element, entity);
            }
            return entity;
        }

        /// <summary>
        /// Only characteristic entities on an element with a page are changed. The search criteria
        /// resolved for that page and element supply ShowDeviationsSettings. When present, the
        /// helper returns the adjusted entity; otherwise the entity comes back unchanged.
        /// </summary>
        public static IInspectionPlanEntity ApplyShowDeviationSettingsToEntity(ISearchCriteriaManager searchCriteriaManager, Element element, IInspectionPlanEntity entity)
        {
            if (entity == null || entity.Type != InspectionPlanEntity.Characteristic || element?.Page == null)
                return entity;

            ShowDeviationsConfig showDeviationsSettings = searchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(element.Page, element))?.ShowDeviationsSettings;
            if (showDeviationsSettings != null)
            {
                return QdbDataProviderHelper.ApplyShowDeviationSettingsToEntity(entity, showDeviationsSettings);
            }

            return entity;
        }

        /// <summary>
        /// Reads the configured limit set for limitKey and has the provider compute that limit. It
        /// returns the lower value only when key equals the set's LowerLimitKey, and the upper
        /// value only when key equals UpperLimitKey. A key matching neither, or a missing side,
        /// gives null.
        /// </summary>
        private static double? GetLimitValue(ISettingsService settingsService, ILimitProvider limitProvider, WellKnownToleranceLimits limitKey, ushort key)
        {
            ToleranceLimitsConfiguration limitsConfig = settingsService.ToleranceLimitsConfiguration;
            ToleranceLimits limitConfig = limitsConfig[limitKey];
            var limit = limitProvider.GetLimit(limitKey, limitsConfig);
            if (key == limitConfig.LowerLimitKey && limit.LowerTol != null)
            {
                return limit.LowerTol.Value;
            }
            if (key == limitConfig.UpperLimitKey && limit.UpperTol != null)
            {
                return limit.UpperTol.Value;
            }
            return null;
        }

        /// <summary>
        /// The first argument is an attribute key whose description starts the text. For Qdb.Part,
        /// Qdb.Measurement and Qdb.MeasurementValue with more than two arguments, the third
        /// argument's description is appended after " - ". Returns an empty string without
        /// arguments or configuration. Convert.ToUInt16 throws for values outside 0–65535 or text
        /// that isn't a number.
        /// </summary>
        public static string GetAttributeSystemVarDescription(IInspectionPlanLookupService inspectionPlanService, SystemVar variable, object[] arguments)
        {
            var description = new StringBuilder();
            if (arguments == null || arguments.IsEmpty() || inspectionPlanService.Configuration == null)
                return description.ToString();

            description.Append(GetAttributeKeyDescription(inspectionPlanService, Convert.ToUInt16(arguments[0])));
            if (arguments.Length > 2)
            {
                if (variable.Name == "Qdb.Part" || variable.Name == "Qdb.Measurement" || variable.Name == "Qdb.MeasurementValue")
                {
                    description.Append(" - ");
                    description.Append(GetAttributeKeyDescription(inspectionPlanService, Convert.ToUInt16(arguments[2])));
                }
            }

            return description.ToString();
        }

        /// <summary>
        /// The configured description wins. Without a definition, only the two name keys get
        /// localized text; every other key, including the limit keys, gives an empty string.
        /// </summary>
        public static string GetAttributeKeyDescription(IInspectionPlanLookupService inspectionPlanService, ushort key)
        {
            AbstractAttributeDefinition definition = inspectionPlanService.Configuration?.GetDefinition(key);
            if (definition != null)
            {
                return definition.Description;
            }

            if (key == (ushort)AttributeKey.PartName)
            {
                return ResourceHelper.Get(typeof(DataProvider), "PartName");
            }
            if (key == (ushort)AttributeKey.CharacteristicName)
            {
                return ResourceHelper.Get(typeof(DataProvider), "CharacteristicName");
            }

            return "";
        }

        /// <summary>
        /// Collects the visible attribute definitions for the variable's category and adds name and
        /// warning-limit definitions that aren't configured. It then emits one sample per
        /// definition. parameterIndex -1 yields a full call expression, 0 yields just the key, and
        /// any other index yields no samples. Without configuration the array is empty.
        /// </summary>
        public static SystemVarSampleValue[] GetAttributeSystemVarSamples(IInspectionPlanLookupService inspectionPlanService, SystemVar variable, int parameterIndex)
        {
            List<SystemVarSampleValue> sampleValues = new List<SystemVarSampleValue>();
            if (inspectionPlanService.Configuration == null)
            {
                return sampleValues.ToArray();
            }

            List<AbstractAttributeDefinition> attributeDefinitions = new List<AbstractAttributeDefinition>();
            switch (variable.Name)
            {
                case "Qdb.Part":
                    // Only attributes that VerifyConfiguration.IsVisible accepts are offered.
                    attributeDefinitions.AddRange(inspectionPlanService.Configuration.PartAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
                    if (inspectionPlanService.Configuration.GetDefinition((ushort)AttributeKey.PartName) == null)
                    {
                        attributeDefinitions.Add(new AttributeDefinition((ushort)AttributeKey.PartName, ResourceHelper.Get(typeof(DataProvider), "PartName"), AttributeType.AlphaNumeric, 200, true));
                    }
                    break;
                case "Qdb.Characteristic":
                case "Qdb.FirstCharacteristic":
                    attributeDefinitions.AddRange(inspectionPlanService.Configuration.CharacteristicAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
                    if (inspectionPlanService.Configuration.GetDefinition((ushort)AttributeKey.CharacteristicName) == null)
                    {
                        attributeDefinitions.Add(new AttributeDefinition((ushort)AttributeKey.CharacteristicName, ResourceHelper.Get(typeof(DataProvider), "CharacteristicName"), AttributeType.AlphaNumeric, 200, true));
                    }
                    // For characteristics only the warning limits are added when unconfigured, not
                    // control or scrap limits, and their descriptions come from QdbResources.
                    if (inspectionPlanService.Configuration.GetDefinition((ushort)AttributeKey.LowerWarningLimit) == null)
                    {
                        attributeDefinitions.Add(new AttributeDefinition((ushort)AttributeKey.LowerWarningLimit, ResourceHelper.Get<QdbResources>("LowerWarningLimit"), AttributeType.Float, 0, true));
                    }
                    if (inspectionPlanService.Configuration.GetDefinition((ushort)AttributeKey.UpperWarningLimit) == null)
                    {
                        attributeDefinitions.Add(new AttributeDefinition((ushort)AttributeKey.UpperWarningLimit, ResourceHelper.Get<QdbResources>("UpperWarningLimit"), AttributeType.Float, 0, true));
                    }
                    break;
                case "Qdb.Measurement":
                case "Qdb.ReferenceMeasurement.Measurement":
                case "Qdb.SearchCriteriaAttribute":
                    attributeDefinitions.AddRange(inspectionPlanService.Configuration.MeasurementAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
                    break;
                case "Qdb.MeasurementValue":
                    attributeDefinitions.AddRange(inspectionPlanService.Configuration.ValueAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
                    break;
                case "Qdb.ReferenceMeasurement.Value":
                    // This adds the configured definition as is. If the actual-value key is not
                    // configured, nothing is added.
                    var actualValueDefinition = inspectionPlanService.Configuration.GetDefinition((ushort)AttributeKey.ActualValue);
                    if (actualValueDefinition != null)
                    {
                        attributeDefinitions.Add(actualValueDefinition);
                    }
                    break;
            }

            // One array is reused for every definition, and slot 0 holds the current key when
            // GenerateCall runs; this requires the variable to have at least one default
            // parameter.
            object[] defaultParameterValues = variable.GetDefaultParameterValues();
            foreach (var definition in attributeDefinitions)
            {
                // Priority3000 marks the main key of each variable: measurement name, actual
                // value, part name or characteristic name. Every search-criteria attribute also
                // gets it; all others keep Default.
                SystemVarOrderAttribute order = SystemVarOrderAttribute.Default;
                switch (variable.Name)
                {
                    case "Qdb.Measurement":
                        if (definition.Key == (ushort)AttributeKey.MeasurementName)
                        {
                            order = SystemVarOrderAttribute.Priority3000;
                        }

                        break;
                    case "Qdb.MeasurementValue":
                    case "Qdb.ReferenceMeasurement.Value":
                        if (definition.Key == (ushort)AttributeKey.ActualValue)
                        {
                            order = SystemVarOrderAttribute.Priority3000;
                        }

                        break;
                    case "Qdb.Part":
                        if (definition.Key == (ushort)AttributeKey.PartName)
                        {
                            order = SystemVarOrderAttribute.Priority3000;
                        }

                        break;
                    case "Qdb.Characteristic":
                    case "Qdb.FirstCharacteristic":
                        if (definition.Key == (ushort)AttributeKey.CharacteristicName)
                        {
                            order = SystemVarOrderAttribute.Priority3000;
                        }

                        break;
                    case "Qdb.SearchCriteriaAttribute":
                        order = SystemVarOrderAttribute.Priority3000;
                        break;
                    default:
                        break;
                }
                defaultParameterValues[0] = definition.Key;
                if (parameterIndex != -1)
                {
                    if (parameterIndex == 0)
                    {
                        // The key is written with invariant digits, e.g. key 1002 gives "1002", so
                        // the sample doesn't depend on the current culture.
                        sampleValues.Add(new SystemVarSampleValue(definition.Key.ToString(CultureInfo.InvariantCulture), definition.Description, null, order));
                    }
                }
                else
                {
                    // Here the sample is the generated call text for the variable with the current
                    // key in its first parameter.
                    sampleValues.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, defaultParameterValues), definition.Description, null, order));
                }
            }

            return sampleValues.ToArray();
        }
    }
}
