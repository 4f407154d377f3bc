/*
 * Builds the global system variables a report's data provider exposes. They cover the current
 * inspection plan filter, the measurement filter names of the current element, and the names,
 * paths and roundtrip paths of inspection plan entities, plus legacy variants of several of these.
 * GetSystemVars pairs each variable key with a resolver method through BuildParameterSystemVar,
 * and a second chained call adds an overload that takes a level argument. At evaluation time the
 * resolvers read the element from the CallingContext or query the four services injected at
 * construction, and the path and name work goes to SharedSystemVarsOperations. The legacy
 * resolvers read the variable's Tag to decide which part of an entity to return, so one method can
 * serve several variables.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// Supplies the data provider's system variable collection and the resolver callbacks behind
    /// it; an instance must exist before GetSystemVars is called, because the callbacks capture
    /// this instance and its services.
    /// </summary>
    public class CommonDataProviderSystemVars
    {
        /// <summary>
        /// These services are set once in the constructor and are shared by every resolver below,
        /// so they must stay valid for as long as the returned variables can be evaluated.
        /// </summary>
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly IInstanceResolver _InstanceResolver;

        public CommonDataProviderSystemVars(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService,
            ISearchCriteriaManager searchCriteriaManager, IInstanceResolver instanceResolver)

        {
            // Each argument is checked here and a null one throws at once, so no resolver needs
            // its own null check on these fields later.
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        public (SystemVarCategory, ISystemVarCollection) GetSystemVars()
        {
            // Looked up once and reused as the description of the level parameter in every
            // level-taking overload registered below.
            var levelParameterDesc = ResourceHelper.Get<DataProvider>("Qdb.CharacteristicPart.LevelParameter");
            // Each entry gets a key, the DataProvider category, a localized description and a
            // measurement data type; where a Tag is set, the resolver uses it to tell apart
            // variables that share the same method.
            var systemVars = new SystemVarCollection
            {
                new DataProviderSystemVar("Qdb.CurrentInspectionPlanFilter",
                    Implementation.ReportingSystemVarCategories.DataProvider,
                    ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentInspectionPlanFilter"), SystemVarMeasurementDataType.None)
                    .BuildParameterSystemVar(GetCurrentInspectionPlanFilter),

                new DataProviderSystemVar("Qdb.Databinding.CurrentMeasurementFilter",
                    Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "CurrentMeasurementFilterPerElement"), SystemVarMeasurementDataType.None)
                    .BuildParameterSystemVar(GetCurrentMeasurementFilterPerElement),

                //Deprecated
                new DataProviderSystemVar("Deprecated.Qdb.FirstItemName", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("FirstItemName"), SystemVarMeasurementDataType.None)
                { Tag = "FirstItemName", IsLegacySystemVar = true }.BuildParameterSystemVar(GetFirstPathAndName),

                new DataProviderSystemVar("Deprecated.Qdb.FirstItemPath", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("FirstItemPath"), SystemVarMeasurementDataType.None)
                { Tag = "FirstItemPath", IsLegacySystemVar = true }.BuildParameterSystemVar(GetFirstPathAndName),

                new DataProviderSystemVar("Deprecated.Qdb.FirstItemExtension", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("FirstItemNameExtension"), SystemVarMeasurementDataType.None)
                { Tag = "FirstItemExtension", IsLegacySystemVar = true }.BuildParameterSystemVar(GetFirstPathAndName),

                new DataProviderSystemVar("Deprecated.Qdb.FirstItemNameWithoutExtension", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("FirstItemNameWithoutExtension"), SystemVarMeasurementDataType.None)
                { Tag = "FirstItemNameWithoutExtension", IsLegacySystemVar = true }.BuildParameterSystemVar(GetFirstPathAndName),

                new DataProviderSystemVar("Deprecated.Qdb.ParentName", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "ItemParentName"), SystemVarMeasurementDataType.None)
                { Tag = "Name", IsLegacySystemVar = true }.BuildParameterSystemVar(this.GetLegacyCommonPathAndName)
                .BuildParameterSystemVar(this.GetLegacyCommonPathAndName, levelParameterDesc),

                new DataProviderSystemVar("Deprecated.Qdb.ParentPath", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "ItemParentPath"), SystemVarMeasurementDataType.None)
                { Tag = "Path", IsLegacySystemVar = true }.BuildParameterSystemVar(this.GetLegacyCommonPathAndName)
                .BuildParameterSystemVar(this.GetLegacyCommonPathAndName, levelParameterDesc),

                new DataProviderSystemVar("Qdb.InspectionPlanEntity.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntity.Name"), SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
                { Tag = "Name", CategoryGroup = SystemVarOrderAttribute.Priority4000 }
                    .BuildParameterSystemVar(this.GetPathAndName)
                    .BuildParameterSystemVar(this.GetPathAndName, levelParameterDesc),

                new DataProviderSystemVar("Qdb.InspectionPlanEntity.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntity.Path"), SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
                { Tag = "Path", CategoryGroup = SystemVarOrderAttribute.Priority4000 }.BuildParameterSystemVar(this.GetPathAndName).BuildParameterSystemVar(this.GetPathAndName, levelParameterDesc),

                new DataProviderSystemVar("Qdb.InspectionPlanEntity.RoundtripPath", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntity.RoundtripPath"), SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
                { Tag = "RoundtripPath", CategoryGroup = SystemVarOrderAttribute.Priority4000 }.BuildParameterSystemVar(this.GetPathAndName).BuildParameterSystemVar(this.GetPathAndName, levelParameterDesc),

                //Deprecated
                new DataProviderSystemVar("Deprecated.Qdb.InspectionPlanEntity.Name", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntity.Name"), SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
                { Tag = "Name", IsLegacySystemVar = true }.BuildParameterSystemVar(this.GetPathAndNameString).BuildParameterSystemVar(this.GetPathAndNameString, levelParameterDesc),

                new DataProviderSystemVar("Deprecated.Qdb.InspectionPlanEntity.Path", Implementation.ReportingSystemVarCategories.DataProvider, ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntity.Path"), SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
                { Tag = "Path", IsLegacySystemVar = true }.BuildParameterSystemVar(this.GetPathAndNameString).BuildParameterSystemVar(this.GetPathAndNameString, levelParameterDesc)
            };

            // The variables are filed under the Global category, even though each one carries the
            // DataProvider category in its own definition.
            return (BasicSystemVarCategories.Global, systemVars);
        }

        /// <summary>
        /// Neither the variable nor the context is read, so the value is the same for every element
        /// in the report.
        /// </summary>
        private object GetCurrentInspectionPlanFilter(SystemVar variable, CallingContext context)
        {
            // If no inspection plan filter is set, the null-conditional chain yields an empty
            // string rather than null, so an unfiltered plan still gives a text value.
            return _InspectionPlanService.InspectionPlanFilter?.FilterToString(_InspectionPlanService, true) ?? "";
        }

        /// <summary>
        /// Lists the names of the measurement filters attached to the element being evaluated, one
        /// name per line.
        /// </summary>
        private string GetCurrentMeasurementFilterPerElement(SystemVar variable, CallingContext context)
        {
            var element = CallingContextHelper.ExtractElement(context);

            // With no element in the context the result is null, which differs from the empty
            // string returned for an element that has no measurement filters.
            if (element is null)
            {
                return null;
            }

            var sb = new StringBuilder();

            // Only MeasurementFilterEntry instances are kept, so other plot data filter types
            // never show up in the text.
            foreach (var filter in element.GetPlotDataFilters().OfType<MeasurementFilterEntry>())
            {
                // A line break is added before every name except the first, so there is no
                // trailing newline; for filters A and B the result is "A", a newline, then "B".
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }
                sb.Append(filter.GetName());
            }

            return sb.ToString();
        }

        #region Defrecated
        /// <summary>
        /// This method is used by depricated system variable and should not be used!
        /// </summary>
        [Obsolete("This method is used by depricated system variable and should not be used!")]

        private string GetFirstPathAndName(SystemVar variable, CallingContext context)

        {
            var element = CallingContextHelper.ExtractElement(context);

            if (element is null)
            {
                return null;
            }
            // Asks the data binding service for the inspection plan entities bound to the element.
            var inspectionPlanEntities = _DataBindingService.GetEntities(element, true);

            // An element with no bound entities yields null, the same as a missing element.
            if (inspectionPlanEntities.Count <= 0)
            {
                return null;
            }

            string result = null;
            // Only the path of the first entity is used, whatever the number of entities bound.
            var firstItem = inspectionPlanEntities.First().Path;
            // The Tag set in GetSystemVars selects the part of the path to return; any other tag
            // leaves result null.
            switch ((string)variable.Tag)
            {
                case "FirstItemName":
                    result = firstItem.Name;
                    break;

                case "FirstItemPath":
                    result = firstItem.ToString();
                    break;

                case "FirstItemExtension":
                    // For a name such as "part.v2.xml", GetExtension gives ".xml" and the leading
                    // dot is removed to give "xml"; a name with no extension gives an empty
                    // string.
                    result = System.IO.Path.GetExtension(firstItem.Name) ?? string.Empty;
                    if (result.StartsWith("."))
                    {
                        result = result.Substring(1);
                    }
                    break;

                case "FirstItemNameWithoutExtension":
                    // For "part.v2.xml" this gives "part.v2", because only the last extension is
                    // removed.
                    result = System.IO.Path.GetFileNameWithoutExtension(firstItem.Name);
                    break;
            }

            return result;
        }

        /// <summary>
        /// This method is used by depricated system variable and should not be used!
        /// </summary>
        [Obsolete("This method is used by depricated system variable and should not be used!")]
        private string GetLegacyCommonPathAndName(SystemVar variable, CallingContext context)
        {
            // The overload without a level passes a null level on to the level-taking variant.
            return GetLegacyCommonPathAndName(variable, context, default(int?));
        }

        /// <summary>
        /// This method is used by depricated system variable and should not be used!
        /// </summary>
        [Obsolete("This method is used by depricated system variable and should not be used!")]
        private string GetLegacyCommonPathAndName(SystemVar variable, CallingContext context,
            [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            // Calls the shared path and name logic in legacy mode with no dependent characteristic
            // index, so only the level can vary for these variables.
            return GetCommonPathAndName(variable, context, level, dependentCharIndex: null, legacy: true);
        }

        private string GetCommonPathAndName(SystemVar variable, CallingContext context,
          [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
          [I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))] int? dependentCharIndex,
          bool legacy)
        {
            // Passes the search criteria manager and instance resolver along with the plan
            // service, so all the work happens in the shared operations.
            return SharedSystemVarsOperations.GetCommonPathAndName(_InspectionPlanService, _SearchCriteriaManager, _InstanceResolver, variable, context, level, dependentCharIndex, legacy);       
        }

        private object GetPathAndName(SystemVar variable, CallingContext context)
        {
            // default for int? is null, so this is the same as calling with no level.
            return GetPathAndName(variable, context, default);
        }

        private object GetPathAndName(SystemVar variable, CallingContext context,
            [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            // The sequence is materialized once, so it can be both checked and passed on without
            // being enumerated twice.
            var list = SharedSystemVarsOperations.GetPathAndName(_InspectionPlanService, _InstanceResolver, variable, context, level).ToList();
            
            // The list and the result of list.IsSingle() are passed to PrepareIndexedResult, which
            // builds the value the variable returns.
            return SharedSystemVarsOperations.PrepareIndexedResult(list, list.IsSingle());
        }



        /// <summary>
        /// This method is used by deprecated system variable and should not be used!
        /// </summary>
        [Obsolete("This method is used by deprecated system variable and should not be used!")]
        private string GetPathAndNameString(SystemVar variable, CallingContext context)
        {
            // Forwards a null level, the same way GetPathAndName does.
            return GetPathAndNameString(variable, context, default);
        }

        /// <summary>
        /// This method is used by deprecated system variable and should not be used!
        /// </summary>
        [Obsolete("This method is used by deprecated system variable and should not be used!")]
        private string GetPathAndNameString(SystemVar variable, CallingContext context,
          [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
        {
            // Uses the same shared lookup as GetPathAndName, but turns the result into a single
            // display string instead of an indexed result.
            var pathAndNames = SharedSystemVarsOperations.GetPathAndName(_InspectionPlanService, _InstanceResolver, variable, context, level).ToList();
            // At most four entries are joined with the current UI culture's list separator, so the
            // text differs between cultures.
            var result = string.Join(CultureInfo.CurrentUICulture.TextInfo.ListSeparator, pathAndNames.Take(4));

            // An ellipsis is added only when entries were left out; with six entries and separator
            // ";" the result is "a;b;c;d;...", while exactly four entries get no ellipsis.
            if (pathAndNames.Count > 4)
            {
                result += $"{CultureInfo.CurrentUICulture.TextInfo.ListSeparator}...";
            }

            // An empty lookup gives an empty string, not null.
            return result;
        }

        #endregion Defrecated
    }
}
