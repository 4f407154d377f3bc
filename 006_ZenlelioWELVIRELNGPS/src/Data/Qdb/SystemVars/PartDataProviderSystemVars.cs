/*
 * Builds and evaluates the report system variables of the part sub-category for a data provider
 * backed by an inspection plan service. GetSystemVars always registers the current part path
 * variables. Only when the service has a configuration does it also add legacy parent and root
 * part variables for each configured part attribute, attribute variables from
 * InspectionPlanAttributeSystemVarCreator, and three overloads of the parameterized "Qdb.Part"
 * variable. The evaluators find the consuming element from the calling context and the common
 * parent or root part bound to its page, look up that entity, and read its name, path or an
 * attribute chosen by the variable's Tag. Path, attribute-value and description lookups go to
 * SharedSystemVarsOperations with the services held by the instance.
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
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using static Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.ParameterSystemVarBuilder;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	/// <summary>
	/// Defines the part data provider system variables.
	/// </summary>
	public class PartDataProviderSystemVars
	{
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly ISettingsService _SettingsService;
		private readonly IInstanceResolver _InstanceResolver;
		/// <summary>
		/// Built once in the constructor from the same services and used only to create the
		/// Deprecated.Qdb.Part.* attribute variables.
		/// </summary>
		private readonly InspectionPlanAttributeSystemVarCreator _InspectionPlanAttributeSystemVarCreator;

		/// <summary>
		/// Initializes a new instance of the <see cref="PartDataProviderSystemVars"/> class.
		/// </summary>
		/// <param name="inspectionPlanService">The inspection plan service.</param>
		/// <param name="searchCriteriaManager">The search criteria manager.</param>
		/// <param name="settingsService">The settings service.</param>
		/// <param name="instanceResolver">The instance resolver.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="inspectionPlanService"/> is null.
		/// <paramref name="searchCriteriaManager"/> is null.
		/// <paramref name="settingsService"/> is null.
		/// <paramref name="instanceResolver"/> is null.
		/// </exception>
		public PartDataProviderSystemVars(
			IInspectionPlanService inspectionPlanService,
			ISearchCriteriaManager searchCriteriaManager,
			ISettingsService settingsService,
			IInstanceResolver instanceResolver)
		{
			// Each of the four dependencies is required; the first null one throws
			// ArgumentNullException before any field after it is set.
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
			// Receives the services that were just checked, so the creator never sees a null
			// dependency.
			_InspectionPlanAttributeSystemVarCreator = new InspectionPlanAttributeSystemVarCreator(_InspectionPlanService, _SearchCriteriaManager,
				_SettingsService, instanceResolver);
		}

		/// <summary>
		/// Gets the system vars.
		/// </summary>
		/// <returns>Returns all system variables.</returns>
		public (SystemVarCategory, ISystemVarCollection) GetSystemVars()
		{
			// Localized description of the level parameter, shared by every overload below that
			// takes a level argument.
			var lparam = ResourceHelper.Get<DataProvider>("Qdb.CharacteristicPart.LevelParameter");
			// The two "Qdb.Part.Path" entries share a name and Tag and differ only in arity, so
			// the expression engine can tell them apart by argument count. The parameterless one
			// evaluates with level 0.
			var systemVarCollection = new SystemVarCollection
			{
				Build<string>(
					new DataProviderSystemVar(
						name: "Qdb.Part.Path",
						category: ReportingSystemVarCategories.DataProvider,
						description: ResourceHelper.Get(typeof(DataProvider), "Qdb.Part.Path"),
						measurementDataType: SystemVarMeasurementDataType.None,
						priority: default,
						descriptionFunction: default,
						samplesFunction: default,
						testerFunction: default)
					{
						// The Tag is not read by GetCommonPathAndName here; evaluation goes
						// straight to SharedSystemVarsOperations.
						Tag = "Part.Path",
						CategoryGroup = SystemVarOrderAttribute.Priority3000
					}, GetCommonPathAndName),
				Build<string, int?>(
					new DataProviderSystemVar(
						name: "Qdb.Part.Path",
						category: ReportingSystemVarCategories.DataProvider,
						description: ResourceHelper.Get(typeof(DataProvider), "Qdb.Part.Path"),
						measurementDataType: SystemVarMeasurementDataType.None,
						priority: default,
						descriptionFunction: default,
						samplesFunction: default,
						testerFunction: default)
					{
						Tag = "Part.Path",
						CategoryGroup = SystemVarOrderAttribute.Priority3000
					},
					GetCommonPathAndName, lparam)
			};

			// Without a configuration there are no part attribute definitions, so only the two
			// path variables are returned.
			if (_InspectionPlanService.Configuration is null)
			{
				return (ReportingSystemVarSubCategories.Part, (ISystemVarCollection)systemVarCollection);
			}

			// Legacy parent part variables. GetParentPartVariable uses the Tag to pick its result:
			// "Name" or "Path" as strings, otherwise a part attribute key.
			systemVarCollection.Add(Build<string>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.ParentPart.Name",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Name"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Name",
					IsLegacySystemVar = true
				}, GetParentPartVariable));

			// The level variant binds to the three-parameter GetParentPartVariable. That overload
			// returns null for a null level and reads from a single data layer instead of all
			// layers.
			systemVarCollection.Add(Build<string, int?>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.ParentPart.Name",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Name"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Name",
					IsLegacySystemVar = true
				}, GetParentPartVariable, lparam));

			systemVarCollection.Add(Build<string>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.ParentPart.Path",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Path"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Path",
					IsLegacySystemVar = true
				}, GetParentPartVariable));

			systemVarCollection.Add(Build<string, int?>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.ParentPart.Path",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Path"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Path",
					IsLegacySystemVar = true
				}, GetParentPartVariable, lparam));

			// One parameterless and one level-taking variable per configured part attribute. The
			// attribute key is stored in Tag and cast back to ushort by the evaluators.
			foreach (var part in _InspectionPlanService.Configuration.PartAttributes)
			{
				systemVarCollection.Add(Build<string>(
					new DataProviderSystemVar(
						name: $"Deprecated.Qdb.ParentPart.{part.Key}",
						category: ReportingSystemVarCategories.DataProvider,
						description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
									 + ": "
									 + part.Description,
						measurementDataType: SystemVarMeasurementDataType.None,
						priority: null,
						descriptionFunction: null,
						samplesFunction: null,
						testerFunction: null)
					{
						Tag = part.Key,
						IsLegacySystemVar = true
					}, GetParentPartVariable));

				// Same attribute as the previous entry, but evaluated relative to an ancestor
				// selected by the level argument.
				systemVarCollection.Add(Build<string, int?>(
					new DataProviderSystemVar(
						name: $"Deprecated.Qdb.ParentPart.{part.Key}",
						category: ReportingSystemVarCategories.DataProvider,
						description: ResourceHelper.Get(typeof(DataProvider), "Prop.CurrentParentPart")
									 + ": "
									 + part.Description,
						measurementDataType: SystemVarMeasurementDataType.None,
						priority: null,
						descriptionFunction: null,
						samplesFunction: null,
						testerFunction: null)
					{
						Tag = part.Key,
						IsLegacySystemVar = true
					}, GetParentPartVariable, lparam));
			}

			// Root part variables have no level overload; they always resolve the RootPartPath of
			// the common parent part.
			systemVarCollection.Add(Build<string>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.RootPart.Name",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "RootPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Name"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Name",
					IsLegacySystemVar = true
				}, GetRootPartVariable));

			systemVarCollection.Add(Build<string>(
				new DataProviderSystemVar(
					name: "Deprecated.Qdb.RootPart.Path",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get(typeof(DataProvider), "RootPart")
								 + ": "
								 + ResourceHelper.Get(typeof(DataProvider), "Path"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: null,
					samplesFunction: null,
					testerFunction: null)
				{
					Tag = "Path",
					IsLegacySystemVar = true
				}, GetRootPartVariable));

			// PartAttributes is enumerated a second time, so each configured attribute also gets a
			// root part variable keyed by the same Tag.
			foreach (var part in _InspectionPlanService.Configuration.PartAttributes)
			{
				systemVarCollection.Add(Build<string>(
					new DataProviderSystemVar(
						name: $"Deprecated.Qdb.RootPart.{part.Key}",
						category: ReportingSystemVarCategories.DataProvider,
						description: ResourceHelper.Get(typeof(DataProvider), "RootPart")
									 + ": "
									 + part.Description,
						measurementDataType: SystemVarMeasurementDataType.None,
						priority: null,
						descriptionFunction: null,
						samplesFunction: null,
						testerFunction: null)
					{
						Tag = part.Key,
						IsLegacySystemVar = true
					}, GetRootPartVariable));
			}

			// A copy, so the configuration's own list is not modified. The synthesized PartName
			// definition (alphanumeric, length 200) is appended here unconditionally;
			// GetAttributesFor adds it only when the configuration lacks it.
			var attDefinitions = new List<AbstractAttributeDefinition>(_InspectionPlanService.Configuration.PartAttributes);
			attDefinitions.Add(new AttributeDefinition(MetaAttributes.Part.PartName, ResourceHelper.Get(typeof(DataProvider), "PartName"),
				AttributeType.AlphaNumeric, 200, true));
			foreach (var attributeDefinition in attDefinitions)
			{
				// Each definition becomes one variable under the name prefix Deprecated.Qdb.Part.
				systemVarCollection.Add(_InspectionPlanAttributeSystemVarCreator.CreateVariableForInspectionPlanAttribute(attributeDefinition, new[] { "Deprecated", "Qdb", "Part" }));
			}

			{
				// Single-argument "Qdb.Part": the argument is an attribute key. The description
				// and sample functions let an editor list the visible part attributes as choices.
				var systemVarUsingAttributeKey = BuildUnknown<int?>(new DataProviderSystemVar(
					name: "Qdb.Part",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get<DataProvider>("Qdb.Part"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: GetAttributeSystemVarDescription,
					samplesFunction: GetAttributeSystemVarSamples,
					testerFunction: null)
				{
					CategoryGroup = SystemVarOrderAttribute.Priority3000
				}, GetSystemVariable,
					ResourceHelper.Get<DataProvider>("Qdb.Part.Parameter0"));
				{
					// ParameterInfos[0] is the attribute key. Defaulting it to the PartName key
					// makes GetDefaultParameterValues, and so the generated sample calls, start
					// from the part name.
					var parameterInfo = systemVarUsingAttributeKey.ParameterInfos[0];
					parameterInfo.SetDefaultValue(MetaAttributes.Part.PartName);
				}
				{
					systemVarCollection.Add(systemVarUsingAttributeKey);
				}
			}
			{
				// Key-and-level overload. It has no samples function, so only the single-argument
				// variant offers sample calls.
				var systemVarUsingAttributeKeyAndLevel = BuildUnknown<int?, int?>(new DataProviderSystemVar(
					name: "Qdb.Part",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get<DataProvider>("Qdb.Part"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: GetAttributeSystemVarDescription,
					samplesFunction: null,
					testerFunction: null)
				{
					CategoryGroup = SystemVarOrderAttribute.Priority3000
				}, GetSystemVariable,
					ResourceHelper.Format<DataProvider>("Qdb.Part.Parameter0"), lparam);
				{
					// Same default as the single-argument variant, so all three overloads default
					// their key to the part name.
					var parameterInfo = systemVarUsingAttributeKeyAndLevel.ParameterInfos[0];
					parameterInfo.SetDefaultValue(MetaAttributes.Part.PartName);
				}
				{
					systemVarCollection.Add(systemVarUsingAttributeKeyAndLevel);
				}
			}
			{
				// Key, level and catalog key overload. The catalog key is passed through to
				// SharedSystemVarsOperations unchanged, with no check here.
				var systemVarUsingAttributeKeyAndLevel = BuildUnknown<int?, int?, int?>(new DataProviderSystemVar(
					name: "Qdb.Part",
					category: ReportingSystemVarCategories.DataProvider,
					description: ResourceHelper.Get<DataProvider>("Qdb.Part"),
					measurementDataType: SystemVarMeasurementDataType.None,
					priority: null,
					descriptionFunction: GetAttributeSystemVarDescription,
					samplesFunction: null,
					testerFunction: null)
				{
					CategoryGroup = SystemVarOrderAttribute.Priority3000
				}, GetSystemVariable,
					ResourceHelper.Format<DataProvider>("Qdb.Part.Parameter0"), lparam,
					ResourceHelper.Get<DataProvider>("Qdb.CatalogeKey.ParameterDesc"));
				{
					var parameterInfo = systemVarUsingAttributeKeyAndLevel.ParameterInfos[0];
					parameterInfo.SetDefaultValue(MetaAttributes.Part.PartName);
				}
				{
					systemVarCollection.Add(systemVarUsingAttributeKeyAndLevel);
				}
			}

			// The returned collection holds, in insertion order, the path variables, the legacy
			// parent and root variables, the Deprecated.Qdb.Part.* variables and the three
			// Qdb.Part overloads.
			return (ReportingSystemVarSubCategories.Part, (ISystemVarCollection)systemVarCollection);
		}

		/// <summary>
		/// The overload chain fills missing arguments: no level means level 0. Every overload
		/// passes a null dependent characteristic index and legacy false.
		/// </summary>
		private string GetCommonPathAndName(SystemVar variable, CallingContext context)
		{
			return GetCommonPathAndName(variable, context, 0, null, false);
		}

		private string GetCommonPathAndName(SystemVar variable, CallingContext context,
			[I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))]
			int? level)
		{
			return GetCommonPathAndName(variable, context, level, null, false);
		}

		/// <summary>
		/// Only this overload reaches the shared implementation; the two shorter ones are separate
		/// so Build can bind delegates of matching arity.
		/// </summary>
		private string GetCommonPathAndName(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))]
			int? level,
			[I18NDescription("Qdb.DependentCharPos.Parameter", typeof(DataProvider))]
			int? dependentCharIndex,
			bool legacy)
		{
			return SharedSystemVarsOperations.GetCommonPathAndName(
				_InspectionPlanService,
				_SearchCriteriaManager,
				_InstanceResolver,
				variable,
				context,
				level,
				dependentCharIndex,
				legacy);
		}

		/// <summary>
		/// Level-taking evaluator for the legacy parent part variables. It uses the binding
		/// information of the one layer identified by the search criteria's AmsID, not the combined
		/// layers used by the parameterless overload.
		/// </summary>
		private string GetParentPartVariable(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))]
			int? level)
		{
			// A missing level yields null instead of a default, unlike GetCommonPathAndName which
			// maps a missing level to 0.
			if (!level.HasValue)
			{
				return null;
			}

			var consumer = context.ExtractElement();
			// Elements not placed on a page have no data binding, so there is nothing to resolve.
			if (consumer?.Page == null)
			{
				return null;
			}

			// The selector identifies the search criteria for this element on its page; only its
			// AmsID is used below.
			var ids = SearchCriteriaSelector.Create(consumer.Page, consumer);

			var comPath = consumer.Page.GetPageDataBindingInformationForSpecificLayer(
				RequestDataMode.None, ids.AmsID, false)?.CommonParentPart;

			// A null or empty common parent path means the bound data shares no parent part.
			if (comPath == null || EnumerableExtensions.IsEmpty(comPath))
			{
				return null;
			}

			// The parent part itself must exist in the inspection plan; its path is then walked up
			// by the level.
			var inspPartItem = _InspectionPlanService.GetEntity(comPath);
			if (inspPartItem == null)
			{
				return null;
			}

			// Name and Path come from the ancestor path alone and need no second lookup.
			switch (variable.Tag)
			{
				case "Name":
					return inspPartItem.Path.Parent(level.Value).Name;
				case "Path":
					return inspPartItem.Path.Parent(level.Value).ToString();
			}

			// Any other Tag is a part attribute key set in GetSystemVars.
			var key = (ushort)variable.Tag;
			// Both name keys are answered from the ancestor path name rather than from a stored
			// attribute.
			if (key == MetaAttributes.Part.PartName || key == MetaAttributes.Part.TxtPartName)
			{
				return inspPartItem.Path.Parent(level.Value).Name;
			}

			// Other attributes need the ancestor entity itself, so a second lookup replaces
			// inspPartItem. An ancestor missing from the plan yields null.
			inspPartItem = _InspectionPlanService.GetEntity(inspPartItem.Path.Parent(level.Value));
			if (inspPartItem == null)
			{
				return null;
			}

			return inspPartItem.GetString(key);
		}

		/// <summary>
		/// Parameterless evaluator for the legacy parent part variables, based on the common parent
		/// part over all layers of the page.
		/// </summary>
		private string GetParentPartVariable(SystemVar variable, CallingContext context)
		{
			var consumer = context.ExtractElement();
			if (consumer?.Page == null)
			{
				return null;
			}

			// Only the Name and Path variables check for an assembly analysis. When one is active
			// they return the localized "Assembly" text instead of a part name or path, and
			// attribute-key variables fall through to the normal lookup.
			if ("Name".Equals(variable.Tag) || "Path".Equals(variable.Tag))
			{
				var resultingSearchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(
					SearchCriteriaSelector.Create(consumer.Page, consumer));
				if (resultingSearchCriteria?.AssemblyAnalysis != null)
				{
					return ResourceHelper.Get(typeof(QdbResources), "Assembly");
				}
			}

			// A null or empty common parent part yields null, just as in the level overload.
			var commonParentPart = GetCommonParentPart(consumer);
			if (commonParentPart == null || EnumerableExtensions.IsEmpty(commonParentPart))
			{
				return null;
			}

			return GetPartVariable(variable, commonParentPart);
		}

		/// <summary>
		/// Null when the element has no page or the page returns no binding information, so callers
		/// only need a null check.
		/// </summary>
		private static PathInformation GetCommonParentPart(Element.Element consumer)
		{
			return consumer.Page?.GetPageDataBindingInformationForAllLayer(RequestDataMode.None, false)?.CommonParentPart;
		}

		/// <summary>
		/// Evaluator for the legacy root part variables, using the root part path of the common
		/// parent part.
		/// </summary>
		private string GetRootPartVariable(SystemVar variable, CallingContext context)
		{
			var consumer = context.ExtractElement();
			// A missing page needs no separate check here, because GetCommonParentPart then
			// returns null.
			if (consumer == null)
			{
				return null;
			}
			var commonPath = GetCommonParentPart(consumer)?.RootPartPath;
			if (commonPath == null || EnumerableExtensions.IsEmpty(commonPath))
			{
				return null;
			}

			return GetPartVariable(variable, commonPath);
		}

		/// <summary>
		/// Shared by the parent and root evaluators. It reads from the entity at partPath itself;
		/// no level is applied.
		/// </summary>
		private string GetPartVariable(SystemVar variable, PathInformation partPath)
		{
			var entity = _InspectionPlanService.GetEntity(partPath);
			if (entity == null)
			{
				return null;
			}

			// Name and Path come from the entity's own path; other Tags are unboxed as ushort
			// attribute keys.
			switch (variable.Tag)
			{
				case "Name":
					return entity.Path.Name;
				case "Path":
					return entity.Path.ToString();
			}

			var key = (ushort)variable.Tag;

			// Both name keys come from the path name, so they have a value even when no such
			// attribute is stored on the entity.
			if (key == MetaAttributes.Part.PartName || key == MetaAttributes.Part.TxtPartName)
			{
				return entity.Path.Name;
			}

			return entity.GetString(key);
		}

		/// <summary>
		/// Description callback of the three Qdb.Part overloads; it passes the evaluated arguments
		/// to the shared description logic.
		/// </summary>
		private string GetAttributeSystemVarDescription(SystemVar variable, object[] arguments)
		{
			return SharedSystemVarsOperations.GetAttributeSystemVarDescription(_InspectionPlanService, variable, arguments);
		}

		/// <summary>
		/// Gets the attribute system vars samples.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="element">The element.</param>
		/// <param name="parameterIndex">The parameter index.</param>
		/// <returns>Returns system variable samples.</returns>
		public SystemVarSampleValue[] GetAttributeSystemVarSamples(SystemVar variable, Element.Element element, int parameterIndex)
		{
			// A missing configuration yields an empty array. A parameterIndex of -1 asks for
			// complete sample calls, 0 asks for attribute key values only, and any other index
			// produces no samples.
			var samples = new List<SystemVarSampleValue>();
			if (_InspectionPlanService.Configuration is null)
			{
				return samples.ToArray();
			}

			var attDefinitions = GetAttributesFor(_InspectionPlanService, variable);
			// One array is reused for all attributes. Slot 0 is overwritten with each key while
			// the remaining slots keep their defaults.
			var defaultParameterValues = variable.GetDefaultParameterValues();
			foreach (var all in attDefinitions)
			{
				// Gives the part name sample Priority3000 so it is ordered apart from the other
				// attributes.
				var order = GetSystemVarOrderFor(variable, all.Key);
				defaultParameterValues[0] = all.Key;
				if (parameterIndex != -1)
				{
					if (parameterIndex == 0)
					{
						// Keys are formatted with the invariant culture, so key 12 always becomes
						// "12" whatever the UI culture.
						samples.Add(new SystemVarSampleValue(all.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), all.Description, category: order));
					}
				}
				else
				{
					// Builds call text from the variable and the current argument array, so every
					// sample differs only in its first argument.
					samples.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, defaultParameterValues), all.Description, category: order));
				}
			}

			return samples.ToArray();
		}

		/// <summary>
		/// Gets the attributes for.
		/// </summary>
		/// <param name="inspectionPlanService">The inspection plan service.</param>
		/// <param name="variable">The variable.</param>
		/// <returns>Returns all attributes belonging to the given system vars.</returns>
		private IEnumerable<AbstractAttributeDefinition> GetAttributesFor(IInspectionPlanLookupService inspectionPlanService, SystemVar variable)
		{
			// Maps a variable name to the attribute definitions it may be called with. The switch
			// also covers characteristic, measurement and value variables; any other name yields
			// an empty list.
			var attDefinitions = new List<AbstractAttributeDefinition>();

			if (inspectionPlanService.Configuration == null)
			{
				return attDefinitions;
			}

			switch (variable.Name)
			{
				case "Qdb.Part":
					// Only attributes that Common.VerifyConfiguration.IsVisible accepts are
					// offered.
					attDefinitions.AddRange(inspectionPlanService.Configuration.PartAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
					// The part name is added only when the configuration does not define it, so it
					// appears once either way.
					if (inspectionPlanService.Configuration.GetDefinition(MetaAttributes.Part.PartName) == null)
					{
						attDefinitions.Add(new AttributeDefinition(MetaAttributes.Part.PartName, ResourceHelper.Get(typeof(DataProvider), "PartName"),
							AttributeType.AlphaNumeric, 200, true));
					}

					break;
				case "Qdb.Characteristic":
				case "Qdb.FirstCharacteristic":
					// Characteristics also get name, lower and upper warning limit definitions
					// whenever the configuration lacks them. The limits are typed Float with
					// length 0.
					attDefinitions.AddRange(inspectionPlanService.Configuration.CharacteristicAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
					if (inspectionPlanService.Configuration.GetDefinition(MetaAttributes.Characteristic.CharName) == null)
					{
						attDefinitions.Add(new AttributeDefinition(MetaAttributes.Characteristic.CharName,
							ResourceHelper.Get(typeof(DataProvider), "CharacteristicName"), AttributeType.AlphaNumeric, 200, true));
					}

					if (inspectionPlanService.Configuration.GetDefinition(MetaAttributes.Characteristic.WarningLimitLower) == null)
					{
						attDefinitions.Add(new AttributeDefinition(MetaAttributes.Characteristic.WarningLimitLower,
							ResourceHelper.Get<QdbResources>("LowerWarningLimit"), AttributeType.Float, 0, true));
					}

					if (inspectionPlanService.Configuration.GetDefinition(MetaAttributes.Characteristic.WarningLimitUpper) == null)
					{
						attDefinitions.Add(new AttributeDefinition(MetaAttributes.Characteristic.WarningLimitUpper,
							ResourceHelper.Get<QdbResources>("UpperWarningLimit"), AttributeType.Float, 0, true));
					}

					break;
				case "Qdb.Measurement":
				case "Qdb.ReferenceMeasurement.Measurement":
				case "Qdb.SearchCriteriaAttribute":
					// Measurement-level variables and the search criteria attribute variable share
					// the visible measurement attributes.
					attDefinitions.AddRange(inspectionPlanService.Configuration.MeasurementAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
					break;
				case "Qdb.MeasurementValue":
					attDefinitions.AddRange(inspectionPlanService.Configuration.ValueAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a)));
					break;
				case "Qdb.ReferenceMeasurement.Value":
					// Reference measurement values offer only the local value definition taken
					// from the configuration, with no visibility filter.
					attDefinitions.Add(inspectionPlanService.Configuration.GetDefinition(MetaAttributes.Value.LocalValue));
					break;
			}

			return attDefinitions;
		}

		/// <summary>
		/// Gets the system vars order for the given attribute or characteristic key.
		/// </summary>
		/// <param name="variable">The system variable.</param>
		/// <param name="attKey">The attribute or characteristic key.</param>
		/// <returns>Returns the order attribute for the given system variable.</returns>
		private static SystemVarOrderAttribute GetSystemVarOrderFor(SystemVar variable, ushort attKey)
		{
			// Returns Priority3000 for the primary attribute of each variable kind (measurement
			// time, local value, part name, characteristic name) and for every search criteria
			// attribute key, and Default for everything else. For example, "Qdb.Part" with the
			// PartName key gives Priority3000, and with any other key gives Default.
			var attCategory = SystemVarOrderAttribute.Default;
			switch (variable.Name)
			{
				case "Qdb.Measurement":
					switch (attKey)
					{
						case MetaAttributes.Measurement.MeasTime:
							attCategory = SystemVarOrderAttribute.Priority3000;
							break;
					}

					break;
				case "Qdb.MeasurementValue":
				case "Qdb.ReferenceMeasurement.Value":
					switch (attKey)
					{
						case MetaAttributes.Value.LocalValue:
							attCategory = SystemVarOrderAttribute.Priority3000;
							break;
					}

					break;
				case "Qdb.Part":
					switch (attKey)
					{
						case MetaAttributes.Part.PartName:
							attCategory = SystemVarOrderAttribute.Priority3000;
							break;
					}

					break;
				case "Qdb.Characteristic":
				case "Qdb.FirstCharacteristic":
					switch (attKey)
					{
						case MetaAttributes.Characteristic.CharName:
							attCategory = SystemVarOrderAttribute.Priority3000;
							break;
					}

					break;
				case "Qdb.SearchCriteriaAttribute":
					attCategory = SystemVarOrderAttribute.Priority3000;
					break;
			}

			return attCategory;
		}

		/// <summary>
		/// Evaluator of the single-argument "Qdb.Part". The key is validated before the shared
		/// lookup, which receives level 0 and a null catalog key.
		/// </summary>
		private object GetSystemVariable(SystemVar var, CallingContext context,
			[I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
		{
			CheckAttributeKey(key);
			return SharedSystemVarsOperations.GetSystemVariable(
				_InspectionPlanService,
				_SearchCriteriaManager,
				_SettingsService,
				_InstanceResolver,
				var, context, key, 0, null, null, false);
		}

		/// <summary>
		/// Key-and-level overload; the level is passed through unchanged, including null.
		/// </summary>
		private object GetSystemVariable(SystemVar var, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key, [I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level)
		{
			CheckAttributeKey(key);
			return SharedSystemVarsOperations.GetSystemVariable(
				_InspectionPlanService,
				_SearchCriteriaManager,
				_SettingsService,
				_InstanceResolver,
				var, context, key, level, null, null, false);
		}

		/// <summary>
		/// Full overload; the catalog key goes to SharedSystemVarsOperations, which this class does
		/// not inspect.
		/// </summary>
		private object GetSystemVariable(
			SystemVar var,
			CallingContext context,
			[I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key,
			[I18NDescription("Qdb.Level.Parameter", typeof(DataProvider))] int? level,
			[I18NDescription("Qdb.CatalogeKey.Parameter", typeof(DataProvider))] int? catKey)
		{
			CheckAttributeKey(key);
			return SharedSystemVarsOperations.GetSystemVariable(
				_InspectionPlanService,
				_SearchCriteriaManager,
				_SettingsService,
				_InstanceResolver,
				var, context, key, level, catKey, null, false);
		}

		/// <summary>
		/// Throws when a key is given that is not a part attribute key. Validation is skipped, and
		/// any key accepted, while there is no configuration or no visible part attribute.
		/// </summary>
		private void CheckAttributeKey(int? key)
		{
			if (_InspectionPlanService.Configuration == null ||
				!_InspectionPlanService.Configuration.PartAttributes.Any(definition => Common.VerifyConfiguration.IsVisible(definition)))
			{
				return;
			}

			// A null key always passes. A non-null key must be recognized by
			// SharedSystemVarsOperations.IsPartKey, or evaluation fails with a localized
			// EvaluationException.
			if (key.HasValue && !SharedSystemVarsOperations.IsPartKey((ushort)key.Value, _InspectionPlanService.Configuration))
			{
				throw new EvaluationException(ResourceHelper.Get<PartDataProviderSystemVars>("InvalidAttributeKeyError"));
			}
		}
	}
}
