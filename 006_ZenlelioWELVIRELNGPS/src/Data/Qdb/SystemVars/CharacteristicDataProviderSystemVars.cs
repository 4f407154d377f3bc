/*
 * Builds the characteristic-related system variables that report expressions can call, and
 * supplies the handlers that evaluate them against the inspection plan entities of the current
 * data provider. GetSystemVars registers several variables under the same name, each with one more
 * optional parameter such as level, catalog key or dependent characteristic position, and binds
 * each to the handler overload with the matching parameter list. The path variables are always
 * registered; the rest only when the inspection plan service has a configuration. Attribute, path
 * and sample handlers forward to SharedSystemVarsOperations with the injected services. The limit
 * and CAD handlers resolve the plan entity themselves: the first entity for legacy variables,
 * otherwise the common parent of all entity paths. Their shorter overloads fill in defaults and
 * delegate to the longest one, which holds all the evaluation logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Evaluation = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// Creates Characteristic-related system variables.
    /// </summary>
    public class CharacteristicDataProviderSystemVars
    {
        /// <summary>
        /// Services shared by every handler below; the constructor checks each one against null, so
        /// the handlers use them without further checks.
        /// </summary>
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly ISettingsService _SettingsService;
        private readonly IInstanceResolver _InstanceResolver;
        /// <summary>
        /// Built once in the constructor from the same four services and reused for every attribute
        /// definition in GetSystemVars.
        /// </summary>
        private readonly InspectionPlanAttributeSystemVarCreator _InspectionPlanAttributeSystemVarCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicDataProviderSystemVars"/> class.
        /// </summary>
        /// <param name="inspectionPlanService">The inspection plan service.</param>
        /// <param name="searchCriteriaManager">The search criteria manager.</param>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="instanceResolver">The instance resolver.</param>
        /// <exception cref="ArgumentNullException">inspectionPlanService
        /// or
        /// searchCriteriaManager
        /// or
        /// instanceResolver</exception>
        public CharacteristicDataProviderSystemVars(IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager,
                                                    ISettingsService settingsService, IInstanceResolver instanceResolver)
        {
            // Each service is rejected when null with an ArgumentNullException naming that
            // parameter, so a half-built instance is never returned.
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
            // Created after all four fields are assigned because it is given the field values, not
            // the raw parameters.
            _InspectionPlanAttributeSystemVarCreator =
                new InspectionPlanAttributeSystemVarCreator(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver);
        }

        /// <summary>
        /// Gets the characteristic system vars in a <see cref="DataProvider" /> context.
        /// </summary>
        public (SystemVarCategory, ISystemVarCollection) GetSystemVars()
        {
            // Localized description of the level parameter, fetched once and reused by every
            // variable family that takes a level argument.
            var levelParameterDescription = ResourceHelper.Get<DataProvider>("Qdb.CharacteristicPart.LevelParameter");
            // The three path variables go into the collection initializer, so they are present
            // even when the configuration check below fails. They share one name and differ only
            // in parameter count: none, level, and level plus the third parameter.
            var result = new SystemVarCollection
                         {
                             ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Qdb.Characteristic.Path", ReportingSystemVarCategories.DataProvider,
                                                                                       ResourceHelper.Get(typeof(DataProvider),
                                                                                                          "Qdb.Characteristic.Path"))
                                                             {
                                                                 // The builder here has no type arguments and the
                                                                 // handler is the two-argument GetCommonPathAndName,
                                                                 // which passes level 0.
                                                                 Tag = "Characteristic.Path",
                                                                 CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                             }, GetCommonPathAndName),

                             ParameterSystemVarBuilder.Build<string, int?>(new DataProviderSystemVar("Qdb.Characteristic.Path", ReportingSystemVarCategories.DataProvider,
                                                                                       ResourceHelper.Get(typeof(DataProvider),
                                                                                                          "Qdb.Characteristic.Path"))
                                                             {
                                                                 // The type arguments line up with the chosen
                                                                 // GetCommonPathAndName overload: a string result and
                                                                 // one int? level.
                                                                 Tag = "Characteristic.Path",
                                                                 CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                             }, GetCommonPathAndName, levelParameterDescription),

                             ParameterSystemVarBuilder.Build<string, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic.Path", ReportingSystemVarCategories.DataProvider,
                                                                                       ResourceHelper.Get(typeof(DataProvider),
                                                                                                          "Qdb.Characteristic.Path"))
                                                             {
                                                                 // Three type arguments: string result, level and
                                                                 // dependent characteristic index, matching the
                                                                 // longest GetCommonPathAndName overload.
                                                                 Tag = "Characteristic.Path",
                                                                 CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                             }, GetCommonPathAndName, levelParameterDescription,
                                                             ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3"))
                         };

            //check characteristic attributes
            if (_InspectionPlanService.Configuration != null)
            {
                // Starts from the configured characteristic attributes and always appends an extra
                // definition with key 2002. The list is new, so adding to it leaves the
                // configuration's own collection untouched.
                var attributeDefinitions = new List<AbstractAttributeDefinition>(_InspectionPlanService.Configuration.CharacteristicAttributes)
                                           {
                                               new AttributeDefinition(2002,
                                                                       ResourceHelper.Get(typeof(DataProvider), "CharacteristicName"),
                                                                       AttributeType.AlphaNumeric, 200, true)
                                           };
                // The warning limit pair is added only when neither key is already defined. If the
                // configuration defines just one of the two, neither is added here, so no key ever
                // appears twice in the list.
                if (attributeDefinitions.All(def => def.Key != MetaAttributes.Characteristic.WarningLimitLower &&
                                                    def.Key != MetaAttributes.Characteristic.WarningLimitUpper))
                {
                    // Both added definitions use length 0 and the same trailing flag as the key
                    // 2002 definition; their display names come from QdbResources, not from
                    // DataProvider.
                    attributeDefinitions.Add(new AttributeDefinition(MetaAttributes.Characteristic.WarningLimitLower, ResourceHelper.Get<QdbResources>("LowerWarningLimit"), AttributeType.AlphaNumeric, 0, true));
                    attributeDefinitions.Add(new AttributeDefinition(MetaAttributes.Characteristic.WarningLimitUpper, ResourceHelper.Get<QdbResources>("UpperWarningLimit"), AttributeType.AlphaNumeric, 0, true));
                }

                // Each definition in list order becomes one variable, so configured attributes
                // come first, then key 2002, then any added warning limit entries.
                foreach (var attributeDefinition in attributeDefinitions)
                {
                    // The creator receives the strings "Deprecated", "Qdb" and "Characteristic" as
                    // given; what it builds from them is decided inside the creator.
                    result.Add(_InspectionPlanAttributeSystemVarCreator.CreateVariableForInspectionPlanAttribute(attributeDefinition, "Deprecated", "Qdb", "Characteristic"));
                }

                // First of four "Qdb.Characteristic" variables with one to four int? parameters:
                // attribute key, level, catalog key and dependent characteristic index. Only this
                // one-parameter form gets the sample provider, so the sample list is offered for
                // the plain key form.
                SystemVar characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?>(new DataProviderSystemVar("Qdb.Characteristic", ReportingSystemVarCategories.DataProvider,
                                                                                           ResourceHelper.Get<DataProvider>("Qdb.Characteristic"),
                                                                                           SystemVarMeasurementDataType.None, null,
                                                                                           new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription),
                                                                                           GetAttributeSystemVarSamples)
                                                                 {
                                                                     CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                 },
                                                                 GetSystemVariable,
                                                                 ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"));
                // The attribute key parameter defaults to 2002, the same key appended to the
                // definition list above, so calling the variable without arguments reads that
                // attribute.
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Two-parameter form: attribute key plus level, bound to the GetSystemVariable
                // overload that forwards the given level instead of 0.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?>(new DataProviderSystemVar("Qdb.Characteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                 ResourceHelper.Get<DataProvider>("Qdb.Characteristic"),
                                                                                                 SystemVarMeasurementDataType.None, null,
                                                                                                 new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                       {
                                                                           CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                       },
                                                                       GetSystemVariable,
                                                                       ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                       levelParameterDescription);
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Three-parameter form adds the catalog key, described with the catalog key
                // resource; each of the four forms sets the same default key afterwards.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                       ResourceHelper.Get<DataProvider>("Qdb.Characteristic"),
                                                                                                       SystemVarMeasurementDataType.None, null,
                                                                                                       new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                             {
                                                                                 CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                             },
                                                                             GetSystemVariable,
                                                                             ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                             levelParameterDescription,
                                                                             ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"));
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Four-parameter form adds the dependent characteristic index as last argument,
                // completing the overload set that GetSystemVariable mirrors one for one.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                             ResourceHelper.Get<DataProvider>("Qdb.Characteristic"),
                                                                                                             SystemVarMeasurementDataType.None, null,
                                                                                                             new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                                   {
                                                                                       CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                                   },
                                                                                   GetSystemVariable,
                                                                                   ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                                   levelParameterDescription,
                                                                                   ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"),
                                                                                   ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3"));
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // First characteristic
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?>(new DataProviderSystemVar("Qdb.FirstCharacteristic", ReportingSystemVarCategories.DataProvider,
                                                                                           ResourceHelper.Get<DataProvider>("Qdb.FirstCharacteristic"),
                                                                                           SystemVarMeasurementDataType.None, null,
                                                                                           new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription),
                                                                                           GetAttributeSystemVarSamples)
                                                                 {
                                                                     IsLegacySystemVar = true, CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                 },
                                                                 GetSingleSystemVariable,
                                                                 ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"));
                // Same default key 2002 as the non-legacy variables, so both families read the
                // same attribute when called without a key.
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // The "Qdb.FirstCharacteristic" forms repeat the "Qdb.Characteristic" parameter
                // lists but are marked legacy and bound to GetSingleSystemVariable, which adds the
                // single flag to the shared call.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?>(new DataProviderSystemVar("Qdb.FirstCharacteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                 ResourceHelper.Get<DataProvider>("Qdb.FirstCharacteristic"),
                                                                                                 SystemVarMeasurementDataType.None, null,
                                                                                                 new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                       {
                                                                           IsLegacySystemVar = true, CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                       },
                                                                       GetSingleSystemVariable,
                                                                       ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                       levelParameterDescription);
                // Every forms' first parameter gets its default after building, because the
                // builder only receives descriptions, not default values.
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Three-parameter legacy form; like the others it only gets the description
                // callback and no sample provider.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?>(new DataProviderSystemVar("Qdb.FirstCharacteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                       ResourceHelper.Get<DataProvider>("Qdb.FirstCharacteristic"),
                                                                                                       SystemVarMeasurementDataType.None, null,
                                                                                                       new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                             {
                                                                                 IsLegacySystemVar = true, CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                             },
                                                                             GetSingleSystemVariable,
                                                                             ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                             levelParameterDescription,
                                                                             ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"));
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Four-parameter legacy form, mapped to the GetSingleSystemVariable overload that
                // passes the dependent characteristic index and a trailing true.
                characteristicSystemVar =
                    ParameterSystemVarBuilder.BuildUnknown<int?, int?, int?, int?>(new DataProviderSystemVar("Qdb.FirstCharacteristic", ReportingSystemVarCategories.DataProvider,
                                                                                                             ResourceHelper.Get<DataProvider>("Qdb.FirstCharacteristic"),
                                                                                                             SystemVarMeasurementDataType.None, null,
                                                                                                             new Func<SystemVar, object[], string>(GetAttributeSystemVarDescription))
                                                                                   {
                                                                                       IsLegacySystemVar = true, CategoryGroup = SystemVarOrderAttribute.Priority3000
                                                                                   },
                                                                                   GetSingleSystemVariable,
                                                                                   ResourceHelper.Format<DataProvider>("Qdb.Characteristic.Parameter0"),
                                                                                   levelParameterDescription,
                                                                                   ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"),
                                                                                   ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3"));
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue((ushort)2002);
                result.Add(characteristicSystemVar);

                // Characteristic Limit Variables
                var relativePositionDescription = ResourceHelper.Get<DataProvider>("Qdb.Characteristic.LimitModeParameter");
                // Descriptions of the limit type and relative mode parameters, shared by the four
                // "Qdb.Characteristic.Limit" forms below.
                var limitTypeDescription = ResourceHelper.Get<DataProvider>("Qdb.Characteristic.LimitTypeParameter");

                // Two type arguments mean a string result and a string limit type; the missing
                // relative argument becomes 1 in the handler, so this form returns limits relative
                // to the nominal value.
                characteristicSystemVar = ParameterSystemVarBuilder.Build<string, string>(new DataProviderSystemVar("Qdb.Characteristic.Limit", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "Qdb.Characteristic.Limits"),
                                                                                     SystemVarMeasurementDataType.None, null, null,
                                                                                     GetLimitsSystemVarSamples)
                                                           {
                                                               CategoryGroup = SystemVarOrderAttribute.Priority2000
                                                           }, GetLimitsSystemVariable, limitTypeDescription);
                // The limit type parameter defaults to the name of the Nominal tolerance limit,
                // the same value the zero-parameter handler uses.
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue(Common.WellKnownToleranceLimits.Nominal.ToString());
                result.Add(characteristicSystemVar);

                // Adds the relative mode argument; in this form the level passed on to the main
                // handler is 0.
                characteristicSystemVar = ParameterSystemVarBuilder.Build<string, string, int?>(new DataProviderSystemVar("Qdb.Characteristic.Limit", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "Qdb.Characteristic.Limits"),
                                                                                     SystemVarMeasurementDataType.None, null, null,
                                                                                     GetLimitsSystemVarSamples)
                                                           {
                                                               CategoryGroup = SystemVarOrderAttribute.Priority2000
                                                           }, GetLimitsSystemVariable, limitTypeDescription,
                                                           relativePositionDescription);
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue(Common.WellKnownToleranceLimits.Nominal.ToString());
                result.Add(characteristicSystemVar);

                // Adds the level argument; the dependent characteristic index stays null.
                characteristicSystemVar = ParameterSystemVarBuilder.Build<string, string, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic.Limit", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "Qdb.Characteristic.Limits"),
                                                                                     SystemVarMeasurementDataType.None, null, null,
                                                                                     GetLimitsSystemVarSamples)
                                                           {
                                                               CategoryGroup = SystemVarOrderAttribute.Priority2000
                                                           }, GetLimitsSystemVariable, limitTypeDescription,
                                                           relativePositionDescription,
                                                           levelParameterDescription);
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue(Common.WellKnownToleranceLimits.Nominal.ToString());
                result.Add(characteristicSystemVar);

                // Full parameter list: limit type, relative mode, level and dependent
                // characteristic index, bound directly to the main limits handler.
                characteristicSystemVar = ParameterSystemVarBuilder.Build<string, string, int?, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic.Limit", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "Qdb.Characteristic.Limits"),
                                                                                     SystemVarMeasurementDataType.None, null, null,
                                                                                     GetLimitsSystemVarSamples)
                                                           {
                                                               CategoryGroup = SystemVarOrderAttribute.Priority2000
                                                           }, GetLimitsSystemVariable, limitTypeDescription,
                                                           relativePositionDescription,
                                                           levelParameterDescription,
                                                           ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3"));
                // The limit variables use priority 2000 as category group, while the attribute
                // variables above use 3000.
                characteristicSystemVar.ParameterInfos[0].SetDefaultValue(Common.WellKnownToleranceLimits.Nominal.ToString());
                result.Add(characteristicSystemVar);

                // Deprecated, never used with Dependent Characteristics
                result.Add(ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Deprecated.Qdb.Characteristic.Limit", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "Qdb.Characteristic.Limits"),
                                                                                     SystemVarMeasurementDataType.None, null, null,
                                                                                     GetLimitsSystemVarSamples)
                                                           {
                                                               // Zero-parameter legacy form: the handler fixes the
                                                               // type to Nominal and relative mode to 1, and the
                                                               // legacy flag makes it read the first entity instead
                                                               // of the common parent.
                                                               IsLegacySystemVar = true
                                                           }, GetLimitsSystemVariable));


                // CAD position forms take none, one or two parameters; with no arguments the
                // handler uses level 0 and no dependent index.
                result.Add(ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Qdb.Characteristic.CADPosition", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADPosition")),
                                                           GetCadPositionSystemVariable));

                // Level-only form; the handler passes a null dependent characteristic index.
                result.Add(ParameterSystemVarBuilder.Build<string, int?>(new DataProviderSystemVar("Qdb.Characteristic.CADPosition", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADPosition")),
                                                           GetCadPositionSystemVariable, levelParameterDescription));

                // Level plus dependent characteristic index, bound directly to the main CAD
                // position handler.
                result.Add(ParameterSystemVarBuilder.Build<string, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic.CADPosition", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADPosition")),
                                                           GetCadPositionSystemVariable, levelParameterDescription,
                                                           ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3")));

                // Legacy variant under its own name, resolving the first data provider entity
                // instead of the common parent path.
                result.Add(ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Deprecated.Qdb.Characteristic.CADPosition", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider), "CharacteristicCADPosition"))
                                                           {
                                                               IsLegacySystemVar = true
                                                           }, GetCadPositionSystemVariable));

                // CAD direction forms mirror the CAD position forms parameter for parameter and
                // use the direction handlers.
                result.Add(ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Qdb.Characteristic.CADDirection", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADDirection")),
                                                           GetCadDirectionSystemVariable));

                result.Add(ParameterSystemVarBuilder.Build<string, int?>(new DataProviderSystemVar("Qdb.Characteristic.CADDirection", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADDirection")),
                                                           GetCadDirectionSystemVariable, levelParameterDescription));

                result.Add(ParameterSystemVarBuilder.Build<string, int?, int?>(new DataProviderSystemVar("Qdb.Characteristic.CADDirection", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider),
                                                                                                        "CharacteristicCADDirection")),
                                                           GetCadDirectionSystemVariable, levelParameterDescription,
                                                           ResourceHelper.Get<DataProvider>("Qdb.Characteristic.Parameter3")));

                // Legacy direction variant; like the position one it sets no category group.
                result.Add(ParameterSystemVarBuilder.Build(new DataProviderSystemVar("Deprecated.Qdb.Characteristic.CADDirection", ReportingSystemVarCategories.DataProvider,
                                                                                     ResourceHelper.Get(typeof(DataProvider), "CharacteristicCADDirection"))
                                                           {
                                                               IsLegacySystemVar = true
                                                           }, GetCadDirectionSystemVariable));

            }
            // When the configuration is null the collection holds only the three path variables,
            // and the category is returned either way.
            return (ReportingSystemVarSubCategories.Characteristic, result);
        }

        /// <summary>
        /// The path with no level argument passes level 0 to the shared operation rather than null.
        /// </summary>
        private string GetCommonPathAndName(SystemVar variable, Evaluation.CallingContext context)
        {
            return SharedSystemVarsOperations.GetCommonPathAndName(_InspectionPlanService, _SearchCriteriaManager, _InstanceResolver, variable, context, 0);
        }

        /// <summary>
        /// Level is forwarded unchanged, so a null level from the expression reaches the shared
        /// operation as null.
        /// </summary>
        private string GetCommonPathAndName(SystemVar variable, Evaluation.CallingContext context,
                                            [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            return SharedSystemVarsOperations.GetCommonPathAndName(_InspectionPlanService, _SearchCriteriaManager, _InstanceResolver, variable, context, level);
        }

        /// <summary>
        /// Adds the dependent characteristic index; all three overloads share one implementation in
        /// SharedSystemVarsOperations.
        /// </summary>
        private string GetCommonPathAndName(SystemVar variable, Evaluation.CallingContext context,
                                            [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                            [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            return SharedSystemVarsOperations.GetCommonPathAndName(_InspectionPlanService, _SearchCriteriaManager, _InstanceResolver, variable, context, level, dependentCharIndex);
        }

        /// <summary>
        /// Description callback for the attribute variables; it receives the call arguments so the
        /// text can follow the chosen key.
        /// </summary>
        private string GetAttributeSystemVarDescription(SystemVar variable, object[] arguments)
        {
            return SharedSystemVarsOperations.GetAttributeSystemVarDescription(_InspectionPlanService, variable, arguments);
        }

        /// <summary>
        /// Handler for the one-parameter "Qdb.Characteristic" form: the key is validated first,
        /// then the value is read with level 0.
        /// </summary>
        private object GetSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                         [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
        {
            // Throws before any data access when the key is not a characteristic key, so
            // evaluation fails with a localized message instead of returning a value.
            CheckAttributeKey(key);
            // An explicit 0 fills the level slot, so omitting the level means level 0, unlike the
            // two-parameter form which forwards whatever level was given.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, 0);
        }

        private object GetSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                         [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                         [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            CheckAttributeKey(key);
            // Level goes through unchanged, including null.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level);
        }

        private object GetSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                         [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                         [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                         [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey)
        {
            CheckAttributeKey(key);
            // Catalog key is forwarded as the next argument after level.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level, catKey);
        }

        private object GetSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                         [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                         [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                         [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey,
                                         [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            CheckAttributeKey(key);
            // All four arguments are forwarded; every GetSystemVariable overload runs
            // CheckAttributeKey first.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level, catKey, dependentCharIndex);
        }

        /// <summary>
        /// Legacy counterpart of GetSystemVariable: same key check and arguments, plus the single
        /// flag passed to the shared operation.
        /// </summary>
        private object GetSingleSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
        {
            CheckAttributeKey(key);
            // Level defaults to 0 and single is passed by name so the optional parameters in
            // between keep their defaults.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, 0, single: true);
        }

        private object GetSingleSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                               [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            CheckAttributeKey(key);
            // Same as the two-parameter GetSystemVariable call with single: true added.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level, single: true);
        }

        private object GetSingleSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                               [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                               [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey)
        {
            CheckAttributeKey(key);
            // Same as the three-parameter GetSystemVariable call with single: true added.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level, catKey, single: true);
        }

        private object GetSingleSystemVariable(SystemVar variable, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
                                               [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                               [I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey,
                                               [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            CheckAttributeKey(key);
            // Same as the four-parameter GetSystemVariable call plus a trailing true, where the
            // shorter single overloads pass single: true by name.
            return SharedSystemVarsOperations.GetSystemVariable(_InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, variable, context, key, level, catKey, dependentCharIndex, true);
        }

        /// <summary>
        /// Validation is skipped when there is no configuration or when no characteristic attribute
        /// definition is visible; in those cases any key is accepted.
        /// </summary>
        private void CheckAttributeKey(int? key)
        {
            // Visibility is judged per definition by VerifyConfiguration.IsVisible; one visible
            // definition is enough to switch validation on.
            if (_InspectionPlanService.Configuration != null &&
                _InspectionPlanService.Configuration.CharacteristicAttributes.Any(definition => Common.VerifyConfiguration.IsVisible(definition)))
            {
                // A null key passes, because the shared operation is then called with a null key;
                // only non-null keys are checked through IsCharacteristicKey with the key cast to
                // ushort.
                if (key != null && !SharedSystemVarsOperations.IsCharacteristicKey((ushort)key, _InspectionPlanService.Configuration))
                {
                    // EvaluationException with a message localized for this class, so the
                    // expression engine reports an invalid attribute key.
                    throw new EvaluationException(ResourceHelper.Get<CharacteristicDataProviderSystemVars>("InvalidAttributeKeyError"));
                }
            }
        }

        /// <summary>
        /// The element argument is not used; samples depend only on the inspection plan service,
        /// the variable and the parameter index.
        /// </summary>
        private SystemVarSampleValue[] GetAttributeSystemVarSamples(SystemVar variable, NGPS.Element.Element element, int parameterIndex)
        {
            return SharedSystemVarsOperations.GetAttributeSystemVarSamples(_InspectionPlanService, variable, parameterIndex);
        }

        /// <summary>
        /// Gets the sample values of the limit system variables, one for each well known tolerance limit.
        /// </summary>
        public SystemVarSampleValue[] GetLimitsSystemVarSamples(SystemVar variable, NGPS.Element.Element element, int parameterIndex)
        {
            // One sample is produced per tolerance limit at most, so the result size is either the
            // number of enum values or zero.
            var result = new List<SystemVarSampleValue>();
            // Tolerance limit settings supply the display name of each limit, used as the sample
            // label.
            var settings = _SettingsService.ToleranceLimitsConfiguration;
            // Every declared WellKnownToleranceLimits value, in the ascending numeric order in
            // which Enum.GetValues returns them.
            foreach (var tolerance in Enum.GetValues(typeof(Common.WellKnownToleranceLimits)).Cast<Common.WellKnownToleranceLimits>())
            {
                // Starts from the variable's default parameter values so the generated call
                // carries the defaults for all parameters except the limit type.
                var newParamenters = variable.GetDefaultParameterValues();
                // The limit type parameter is always first, so index 0 receives the enum name, for
                // example "Nominal".
                newParamenters[0] = tolerance.ToString();
                // An index of -1 asks for whole calls, 0 asks for values of the limit type
                // parameter, and any other index yields no samples, giving an empty array.
                if (parameterIndex != -1)
                {
                    if (parameterIndex == 0)
                    {
                        // For the limit type parameter the sample is the enum name wrapped in
                        // double quotes, a string literal the expression language accepts as that
                        // argument.
                        result.Add(new SystemVarSampleValue("\"" + tolerance + "\"", settings[tolerance].Name, null, SystemVarOrderAttribute.Priority2000));
                    }
                }
                else
                {
                    // For the whole variable the sample is a generated call text built from the
                    // variable and the edited parameter list.
                    result.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, newParamenters), settings[tolerance].Name, null, SystemVarOrderAttribute.Priority2000));
                }
            }

            // Returns an empty array, never null, when nothing was added.
            return result.ToArray();
        }

        /// <summary>
        /// Zero-parameter form: Nominal limits, relative mode 1, then on to level 0 and no
        /// dependent index through the chain below.
        /// </summary>
        private string GetLimitsSystemVariable(SystemVar var, Evaluation.CallingContext context)
        {
            // Relative mode 1 here means the result is shown relative to the nominal value when
            // one exists.
            return GetLimitsSystemVariable(var, context, Common.WellKnownToleranceLimits.Nominal.ToString(), 1);
        }

        /// <summary>
        /// Type only: relative mode still defaults to 1, so only the three-parameter form and
        /// longer can ask for absolute limits.
        /// </summary>
        private string GetLimitsSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.Characteristic.LimitType", typeof(DataProvider))] string type)
        {
            return GetLimitsSystemVariable(var, context, type, 1);
        }

        private string GetLimitsSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.Characteristic.LimitType", typeof(DataProvider))] string type,
                                               [I18NDescription("Qdb.Characteristic.LimitMode", typeof(DataProvider))] int? relative)
        {
            // Level defaults to 0 when the caller gives no level.
            return GetLimitsSystemVariable(var, context, type, relative, 0);
        }

        private string GetLimitsSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.Characteristic.LimitType", typeof(DataProvider))] string type,
                                               [I18NDescription("Qdb.Characteristic.LimitMode", typeof(DataProvider))] int? relative,
                                               [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            // The dependent characteristic index defaults to null; every shorter overload ends up
            // here.
            return GetLimitsSystemVariable(var, context, type, relative, level, null);
        }

        /// <summary>
        /// Resolves the plan entity for the calling context, applies level and deviation settings,
        /// computes the tolerance and formats it; any missing piece yields null instead of an
        /// error.
        /// </summary>
        private string GetLimitsSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                               [I18NDescription("Qdb.Characteristic.LimitType", typeof(DataProvider))] string type,
                                               [I18NDescription("Qdb.Characteristic.LimitMode", typeof(DataProvider))] int? relative,
                                               [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                               [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            // The element is only needed later for the deviation settings, but it is extracted
            // before the null checks.
            var element = CallingContextHelper.ExtractElement(context);
            // Without a data provider in the calling context there are no entities to read, so the
            // variable evaluates to null.
            var dataProvider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            if (dataProvider == null)
            {
                return null;
            }

            // Legacy variables read the first entity of the data provider; all others use the
            // common parent of all entity paths, which may be a group above several
            // characteristics.
            IInspectionPlanEntity planEntity;
            if (var.IsLegacySystemVar)
            {
                planEntity = dataProvider.GetEntities().FirstOrDefault();
            }
            else
            {
                // GetEntity may find no entity for the common path; that null is caught by the
                // checks below.
                planEntity = _InspectionPlanService.GetEntity(dataProvider.GetEntities().Select(e => e.Path).FindCommonParent());
            }

            // Level evaluation only runs on a resolved entity, because the shared operation
            // receives the entity itself.
            if (planEntity != null)
            {
                // Moves from the resolved entity by the level and dependent characteristic index;
                // the result may be null, for example when the requested level does not exist.
                planEntity = SharedSystemVarsOperations.EvaluateLevelParameters(_InspectionPlanService, planEntity, level, dependentCharIndex);
            }

            // Second null check covers both a failed lookup and a failed level evaluation.
            if (planEntity == null)
            {
                return null;
            }

            // Runs only after the null checks, so it always receives an entity; its return value
            // replaces the entity used for the limits.
            planEntity = SharedSystemVarsOperations.ApplyShowDeviationSettingsToEntity(_SearchCriteriaManager, element, planEntity);

            // The tolerance carries nullable lower and upper values, which LimitsToString renders,
            // null becoming a dash.
            var limit = GetLimitToleranceSystemVariable(type, relative, planEntity);
            // Formatting uses the context's format information, so the number format follows the
            // report's formatter or culture.
            return LimitsToString(limit.LowerTol, limit.UpperTol, context.FormatInformations);
        }

        /// <summary>
        /// Reads the limits named by type, then optionally shifts them by the nominal value. An
        /// unknown type leaves the tolerance as a default-constructed one.
        /// </summary>
        private Common.Tolerance GetLimitToleranceSystemVariable(string type, int? relative, IInspectionPlanEntity entity)
        {
            // Default result when the type string does not parse; Enum.TryParse also accepts
            // numeric strings, so "1" selects the limit with value 1.
            var tol = new Common.Tolerance();
            // When parsing fails, parsedType still receives the enum's default value, which the
            // relative branch below compares against.
            if (Enum.TryParse(type, out Common.WellKnownToleranceLimits parsedType))
            {
                tol = GetLimits(entity, parsedType);
            }

            // A null relative compares as false in a lifted comparison, so null and 0 both give
            // absolute limits.
            if (relative > 0)
            {
                // Attribute 2101 is read as a number; when present, both limits are shifted by it.
                var nominal = entity.GetNumber(2101);
                if (nominal != null)
                {
                    // Nullable subtraction keeps a missing limit missing. Example: limits 9.9 and
                    // 10.1 with 2101 = 10 give values near -0.1 and 0.1, shown as "± 0.1" after
                    // rounding.
                    tol = new Common.Tolerance(tol.LowerTol - nominal, tol.UpperTol - nominal);
                }
                else if (parsedType == Common.WellKnownToleranceLimits.Nominal)
                {
                    // When 2101 is missing and the Nominal type was requested, attributes 2112 and
                    // 2113 are read instead of subtracting.
                    var tempLimit = entity.GetNumber(2112);
                    var tempLimitUpper = entity.GetNumber(2113);
                    // Both values must exist; otherwise the tolerance from GetLimits is kept
                    // unchanged.
                    if (tempLimit != null && tempLimitUpper != null)
                    {
                        // A fresh limit provider over the same entity, needed to ask whether each
                        // boundary is natural.
                        var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
                        // The pair 2112 and 2113 is taken as the lower and upper tolerance and
                        // passes through the same natural-boundary step as GetLimits.
                        tol = GetNaturalBoundedTolerance(limitProvider, new Common.Tolerance(tempLimit, tempLimitUpper));
                    }
                }
            }

            // Absolute limits, relative limits, or the default tolerance, depending on the
            // branches taken above.
            return tol;
        }

        /// <summary>
        /// Uses the tolerance limit configuration from settings to pick the lower and upper values
        /// for the requested limit key from the entity's attributes.
        /// </summary>
        private Common.Tolerance GetLimits(IInspectionPlanEntity entity, Common.WellKnownToleranceLimits limitKey)
        {
            var toleranceConfig = _SettingsService.ToleranceLimitsConfiguration;
            var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity));
            // The provider reads attribute values through
            // InspectionPlanEntityAttributeValueProvider, so results follow the entity passed in,
            // including level and deviation adjustments.
            var limit = limitProvider.GetLimit(limitKey, toleranceConfig);
            // Every limit read here passes through the natural-boundary step before being
            // returned.
            return GetNaturalBoundedTolerance(limitProvider, limit);
        }

        /// <summary>
        /// A side is flagged as natural only when its value is zero within 1E-12 and the provider
        /// reports that boundary as natural; LimitAlgorithms receives both flags together with the
        /// tolerance.
        /// </summary>
        private Common.Tolerance GetNaturalBoundedTolerance(ILimitProvider limitProvider, Common.Tolerance tolerance)
        {
            // The flags are computed per side, so a lower limit of 0 can be treated as natural
            // while a nonzero upper limit is kept.
            return LimitAlgorithms.GetNaturalBoundedLimit(tolerance,
                                                          tolerance.LowerTol.IsEqualTo(0, 1E-12) && limitProvider.IsLowerBoundaryNatural(),
                                                          tolerance.UpperTol.IsEqualTo(0, 1E-12) && limitProvider.IsUpperBoundaryNatural());
        }

        /// <summary>
        /// Formats one limit number either through the report's formatter or with plain ToString
        /// under the given provider.
        /// </summary>
        private string FormatValue(double value, Evaluation.FormatInformations formatInformations)
        {
            // The formatter is used only when it exists and handles doubles; any other formatter
            // is ignored for limits.
            if (formatInformations.Formatter != null && formatInformations.Formatter.SupportedType == SystemVarDataType.Double)
            {
                return formatInformations.Formatter.FormatValue(value, formatInformations.Provider);
            }
            else
            {
                // Fallback uses the format provider, so the decimal separator follows the report
                // culture.
                return value.ToString(formatInformations.Provider);
            }
        }

        /// <summary>
        /// Renders a symmetric pair as "± x" and any other pair as "lower; upper", with missing
        /// values shown as "-".
        /// </summary>
        private string LimitsToString(double? lowerLimit, double? upperLimit, Evaluation.FormatInformations formatInformations)
        {
            // The culture is only used for the positive sign; a provider that is not a CultureInfo
            // falls back to the current culture.
            var culture = formatInformations.Provider as System.Globalization.CultureInfo ?? System.Globalization.CultureInfo.CurrentCulture;
            var sb = new System.Text.StringBuilder();

            // Local helper writing one side into the shared builder; it prefixes a plus sign only
            // for values above zero.
            void AppendLimitText(double? limit)
            {
                if (limit.HasValue)
                {
                    // Zero gets no sign, and negative values rely on the number's own formatting
                    // for the minus sign.
                    if (limit.Value > 0.0)
                    {
                        sb.Append(culture.NumberFormat.PositiveSign);
                    }

                    // Example: 0.05 becomes "+0.05" with the culture's positive sign.
                    sb.Append(FormatValue(limit.Value, formatInformations));
                }
                else
                {
                    // A missing limit is written as a single dash, so lower null and upper 0.1
                    // give "-; +0.1".
                    sb.Append("-"); //natural bounded
                }
            }

            // Rounding happens before the symmetry test, so tiny subtraction errors cannot make a
            // symmetric pair look asymmetric.
            if (lowerLimit != null)
            {
                lowerLimit = Math.Round(lowerLimit.Value, 10); //filter floating point error
            }

            if (upperLimit != null)
            {
                upperLimit = Math.Round(upperLimit.Value, 10); //filter floating point error
            }

            // Both limits must exist and sum to zero within 1E-12. Example: -0.1 and 0.1 sum to 0
            // and take the "±" form, while -0.02 and 0.05 do not.
            if (lowerLimit != null && upperLimit != null && (lowerLimit + upperLimit).Value.IsEqualTo(0, 1E-12))
            {
                // The magnitude comes from the lower limit; no plus sign is added in this form.
                sb.Append("± ").Append(FormatValue(Math.Abs(lowerLimit.Value), formatInformations));
            }
            else
            {
                // Asymmetric or partly missing limits are written lower first, then "; ", then
                // upper, for example "-0.02; +0.05".
                AppendLimitText(lowerLimit);
                sb.Append("; ");
                AppendLimitText(upperLimit);
            }

            // Never null; at minimum the text is "-; -" when both limits are missing.
            return sb.ToString();
        }

        /// <summary>
        /// Zero-parameter direction: level 0 and no dependent index, resolved through the
        /// three-parameter overload.
        /// </summary>
        private string GetCadDirectionSystemVariable(SystemVar var, Evaluation.CallingContext context)
        {
            return GetCadDirectionSystemVariable(var, context, 0);
        }

        /// <summary>
        /// Level only; the dependent characteristic index defaults to null.
        /// </summary>
        private string GetCadDirectionSystemVariable(SystemVar var, Evaluation.CallingContext context, [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            return GetCadDirectionSystemVariable(var, context, level, null);
        }

        /// <summary>
        /// Resolves the entity the same way as the limits handler and returns the CAD direction in
        /// square brackets, or null when any step finds nothing.
        /// </summary>
        private string GetCadDirectionSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                                     [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                                     [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            // No data provider means no entities, so the direction is null.
            var dataProvider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            if (dataProvider == null)
            {
                return null;
            }

            // Stays null unless an entity and a direction are both found.
            string result = null;

            IInspectionPlanEntity planEntity;
            // Legacy variables take the first entity; others use the common parent of all entity
            // paths.
            if (var.IsLegacySystemVar)
            {
                planEntity = dataProvider.GetEntities().FirstOrDefault();
            }
            else
            {
                // GetEntity may return null when no entity exists at the common path.
                planEntity = _InspectionPlanService.GetEntity(dataProvider.GetEntities().Select(e => e.Path).FindCommonParent());
            }

            if (planEntity != null)
            {
                // Like the CAD position, this handles the level and the dependentCharIndex.
                // The lookup may return null, which leaves the result null.
                planEntity = SharedSystemVarsOperations.EvaluateLevelParameters(_InspectionPlanService, planEntity, level, dependentCharIndex);

                // The null-conditional call covers a null result of level evaluation; a null
                // direction leaves the result null.
                var direction = planEntity?.GetCadDirection();
                if (direction != null)
                {
                    // The direction value's own string form is wrapped in square brackets.
                    result = new System.Text.StringBuilder().Append("[").Append(direction.Value).Append("]").ToString();
                }
            }

            // Null result means the variable shows no value rather than raising an error.
            return result;
        }

        /// <summary>
        /// Zero-parameter position: level 0 and no dependent index.
        /// </summary>
        private string GetCadPositionSystemVariable(SystemVar var, Evaluation.CallingContext context)
        {
            return GetCadPositionSystemVariable(var, context, 0);
        }

        /// <summary>
        /// Level only; the dependent characteristic index defaults to null.
        /// </summary>
        private string GetCadPositionSystemVariable(SystemVar var, Evaluation.CallingContext context, [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            return GetCadPositionSystemVariable(var, context, level, null);
        }

        /// <summary>
        /// Same resolution as the direction handler, returning the CAD location in square brackets
        /// or null.
        /// </summary>
        private string GetCadPositionSystemVariable(SystemVar var, Evaluation.CallingContext context,
                                                    [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
                                                    [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex)
        {
            // No data provider in the context yields null.
            var dataProvider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            if (dataProvider == null)
            {
                return null;
            }

            string result = null;

            IInspectionPlanEntity planEntity;
            // First entity for legacy variables, common parent entity for the others.
            if (var.IsLegacySystemVar)
            {
                planEntity = dataProvider.GetEntities().FirstOrDefault();
            }
            else
            {
                // The common parent path may not resolve to an entity; the checks below handle
                // that.
                planEntity = _InspectionPlanService.GetEntity(dataProvider.GetEntities().Select(e => e.Path).FindCommonParent());
            }

            if (planEntity != null)
            {
                // Level evaluation can return null, checked separately below.
                planEntity = SharedSystemVarsOperations.EvaluateLevelParameters(_InspectionPlanService, planEntity, level, dependentCharIndex);
            }

            // A second check is needed because level evaluation may have replaced the entity with
            // null.
            if (planEntity != null)
            {
                // Location is nullable; a missing location keeps the result null.
                var position = planEntity.GetCadLocation();
                if (position != null)
                {
                    // The position value's own string form is wrapped in square brackets.
                    result = new System.Text.StringBuilder().Append("[").Append(position.Value).Append("]").ToString();
                }
            }

            // Null when the provider, entity or location is missing.
            return result;
        }
    }
}
