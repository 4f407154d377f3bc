using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	/// <summary>
	/// Implements the system variables of the Qdb data provider.
	/// </summary>
	public class QdbDataProviderSystemVars
	{
		#region members

		/// <summary>
		/// Attribute key of the lower specification limit.
		/// </summary>
		private const ushort LowerSpecificationLimitKey = 2110;

		/// <summary>
		/// Attribute key of the upper specification limit.
		/// </summary>
		private const ushort UpperSpecificationLimitKey = 2111;

		/// <summary>
		/// Attribute key of the part coordinate.
		/// </summary>
		private const ushort PartCoordinateKey = 2543;

		/// <summary>
		/// Attribute key of the surface vector.
		/// </summary>
		private const ushort SurfaceVectorKey = 2544;

		/// <summary>
		/// Attribute key of the tolerance vector.
		/// </summary>
		private const ushort ToleranceVectorKey = 2545;

		/// <summary>
		/// The data binding service.
		/// </summary>
		private readonly IDataBindingService _DataBindingService;

		/// <summary>
		/// The inspection plan service.
		/// </summary>
		private readonly IInspectionPlanService _InspectionPlanService;

		/// <summary>
		/// Names of the currently registered element status info handlers.
		/// </summary>
		private readonly HashSet<string> _CurrentStatusInfoHandler = new HashSet<string>();

		/// <summary>
		/// Collection of all known report system variables.
		/// </summary>
	    private readonly SystemVarCollection _PublishedSystemVars = new SystemVarCollection();

		#endregion

		#region properties

        /// <summary>
        /// Gets the instance resolver for obtaining instances.
        /// </summary>
        private readonly IInstanceResolver _InstanceResolver;
		#endregion

		#region GetSystemVars

		/// <summary>
		/// Initializes the instance of the <see cref="QdbDataProviderSystemVars" /> class.
		/// </summary>
		/// <param name="inspectionPlanService">inspection plan service</param>
		/// <param name="dataBindingService">data binding service</param>
		/// <param name="instanceResolver">instance resolver</param>
		public QdbDataProviderSystemVars(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService,
			IInstanceResolver instanceResolver)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException("inspectionPlanService");
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException("instanceResolver");
		}

		/// <summary>
		/// Initializes the system variables depending on the given report definition and other available data.
		/// </summary>
		/// <param name="report">current report definition</param>
		public void InitializeSystemVars(Report report)
		{
			// With no report nothing is published, and the collection from the previous run is
			// left as it was.
			if (report == null)
				return;
			// remove all system information from the last run
			_PublishedSystemVars.Clear();
			// Removing the collection before adding it again keeps exactly one reference to it in
			// the report's system information when this method runs again on the same report.
			report.SystemInformation.Remove(_PublishedSystemVars);
			report.SystemInformation.Add(_PublishedSystemVars);

			// add system variables
			AddSystemVars(report, _InstanceResolver.Resolve<CommonDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<SearchCriteriaDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<PartDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<CharacteristicDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<StatisticDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<AdditionalDataDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<ReferenceMeasurementDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<EditableMeasurementDataProviderSystemVars>().GetSystemVars());
			AddSystemVars(report, _InstanceResolver.Resolve<MeasurementStatisticSystemVars>().GetLegacySystemVars());

            // generate additional system vars depending on the configuration
            if (_InspectionPlanService.Configuration != null)
            {
				// This variable takes an attribute key as its parameter and resolves it through
				// GetAttributeDescription. It is only created when an inspection plan
				// configuration exists, because that method asks the inspection plan service for
				// the description.
				var attributeDescriptionSysVar = new ParameterSystemVar<string, int?>(
					"Localization.AttributeKey.Description",
					ResourceHelper.Get(typeof(DataProvider), "Qdb.AttributeDescription.Parameter"),
					GetAttributeDescription, ReportingSystemVarCategories.Localization, ResourceHelper.Get(typeof(DataProvider), "Localization.AttributeKey.Description"));
				// The default parameter value is set as a ushort, although the variable's
				// parameter type is int?.
				attributeDescriptionSysVar.ParameterInfos[0].SetDefaultValue(WellKnownKeys.Measurement.Time);
				// It is published without an explicit subcategory, so it keeps the subcategory it
				// already has or falls back to Global.
				PublishSystemVar(attributeDescriptionSysVar);
                // The subcategory is cleared after publishing, so the published variable carries
                // no subcategory from here on.
                attributeDescriptionSysVar.SubCategory = null;

	            // These variables are collected by parsing members of the resolved instances
	            // rather than from GetSystemVars, and they are published without a subcategory
	            // override.
	            var groupedSystemVars = new SystemVarCollection();
	            var parser = new SystemVarParser(groupedSystemVars);
	            parser.IncludeMembers(_InstanceResolver.Resolve<MeasurementAttributeSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<MeasurementValueAttributeSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<DeviationSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<ExceedanceSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<LimitUsageSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<KpiSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<ControlChartSystemVars>());
	            parser.IncludeMembers(_InstanceResolver.Resolve<MeasurementStatisticSystemVars>());
	            PublishSystemVarCollection(report, groupedSystemVars);


				// Status info handlers are only registered inside this branch, so without a
				// configuration the handlers from an earlier run stay on the report.
				InitializeElementStatusInfoHandler(report);
			}

			// This is published after the configuration-dependent variables, and the Valvivia
			// variables come only in that PiWeb mode.
			AddSystemVars(report, _InstanceResolver.Resolve<MeasurementDataProviderSystemVars>().GetSystemVars());
			if (QdbConfiguration.Configuration.PiWebMode == PiWebMode.Valvivia)
				AddSystemVars(report, _InstanceResolver.Resolve<ValviviaDataProviderSystemVars>().GetSystemVars());
        }

		/// <summary>
		/// Adds the given system variables to the current report definition with the given subcategory
		/// </summary>
		/// <param name="report">the report for which the system variables should be initialized</param>
		/// <param name="definition">the system variables and subcategory</param>
		private void AddSystemVars(Report report, (SystemVarCategory subCategory, ISystemVarCollection systemVars) definition)
		{
			PublishSystemVarCollection(report, definition.systemVars, definition.subCategory);
		}

        #endregion

		#region PublishSystemVar

	    /// <summary>
	    /// Publishes the given system variable to the report.
	    /// </summary>
	    /// <param name="var">system variable</param>
	    /// <param name="subCategory">The optional subcategory. If not given, <see cref="SystemVar.SubCategory"/> or
	    /// <see cref="BasicSystemVarCategories.Global"/> will be used.</param>
	    private void PublishSystemVar(SystemVar var, SystemVarCategory subCategory = null)
	    {
	        // Precedence: an explicit subcategory wins, then the variable's own subcategory, then
	        // Global. As a result every published variable ends up with a subcategory, even if an
	        // earlier call cleared it.
	        var.SubCategory = subCategory ?? var.SubCategory ?? BasicSystemVarCategories.Global;
	        _PublishedSystemVars.Add(var);
	    }

		/// <summary>
		/// Publishes the given system variable to the report.
		/// </summary>
		/// <param name="report">the report</param>
		/// <param name="collection">system variable collection</param>
		/// <param name="subCategory">The optional subcategory. If not given, <see cref="SystemVar.SubCategory"/> or
		/// <see cref="BasicSystemVarCategories.Global"/> will be used.</param>
		private void PublishSystemVarCollection(Report report, ISystemVarCollection collection, SystemVarCategory subCategory = null)
		{
			// A null report publishes nothing; with a report the variables go into the shared
			// collection, not into the report directly.
			if (report == null)
				return;            
			foreach (SystemVar systemVar in collection)
				PublishSystemVar(systemVar, subCategory);
		}

        #endregion

		#region element status infos

		/// <summary>
		/// Initializes the element status info handlers of the given report.
		/// </summary>
		/// <param name="report">report definition to modify</param>
		private void InitializeElementStatusInfoHandler(Report report)
		{
			// remove all registered element status info handlers
			foreach (var currentStatusInfoHandler in _CurrentStatusInfoHandler)
				report.ElementStatusInfoHandler.Remove(currentStatusInfoHandler);

			// already added element status info handlers for basic attributes
			var alreadyAdded = new HashSet<ushort>();

			// available parent parts
			var dimName = ResourceHelper.Get(typeof(QdbResources), "ParentPart");
			// The indexer assigns rather than adds, so a handler registered earlier under the same
			// name is replaced.
			report.ElementStatusInfoHandler[dimName] = element =>
			{
				var result = new List<string>();
				var entities = _DataBindingService.GetEntities(element, true);
				foreach (var entity in entities)
				{
					// Root and null entities are skipped, so the text lists only the parent parts
					// of non-root entities. An element bound only to the root yields an empty
					// list.
					if (entity == null || entity.Path.IsRoot)
					{
						continue;
					}
					// A parent path that is the root is shown with the localized root part name
					// instead of its path name.
					result.Add(entity.Path.ParentPartPath.IsRoot ? ResourceHelper.Get<DataBinding.DataBinding>("RootPart") : entity.Path.ParentPartPath.Name);
				}
				return Report.BuildElementInfoHandlerText(result);
			};
			// The name is recorded so the next initialization can remove this handler before
			// registering new ones.
			_CurrentStatusInfoHandler.Add(dimName);

			// available databiding path
			var databindingPathName = ResourceHelper.Get(typeof(QdbResources), "Databindingpath");
			report.ElementStatusInfoHandler[databindingPathName] = element =>
			{
				var result = new List<string>();
				var entities = _DataBindingService.GetEntities(element, true);
				foreach (var entity in entities)
				{
					if (entity == null || entity.Path.IsRoot)
					{
						continue;
					}
					result.Add(entity.Path.ToString());
				}
				return Report.BuildElementInfoHandlerText(result);
			};
			_CurrentStatusInfoHandler.Add(databindingPathName);

			// get the configuration instance
			var configuration = _InspectionPlanService.Configuration;
			if (configuration == null)
				return;

			// process general Basic attributes, first tolerances
			if (configuration.IsCharacteristicKey(LowerSpecificationLimitKey) &&
			    configuration.IsCharacteristicKey(UpperSpecificationLimitKey))
			{
				var tolerances = ResourceHelper.Get(typeof(QdbResources), "Tolerances");
				// These entities are requested with false, unlike the other handlers, and null
				// entries are not checked here.
				report.ElementStatusInfoHandler[tolerances] = element =>
				{
					var result = new List<string>();
					foreach (var entity in _DataBindingService.GetEntities(element, false))
					{
						// consider the entity's tolerance
						var tolerance = entity.GetTolerances();
						// An unbounded tolerance is shown as "undefined", so every entity
						// contributes exactly one entry.
						if (!tolerance.IsUnbounded)
						{
							result.Add(tolerance.ToString());
						}
						else
						{
							result.Add(ResourceHelper.Get<Category>("Undefined"));
						}
					}
					return Report.BuildElementInfoHandlerText(result);
				};
				_CurrentStatusInfoHandler.Add(tolerances);
				// Both limit keys are marked as handled so the generic attribute loop below does
				// not register them again.
				alreadyAdded.Add(LowerSpecificationLimitKey);
				alreadyAdded.Add(UpperSpecificationLimitKey);
			}

			// process general Basic attributes, then cad position
			if (configuration.IsCharacteristicKey(PartCoordinateKey) &&
			    configuration.IsCharacteristicKey(SurfaceVectorKey) &&
			    configuration.IsCharacteristicKey(ToleranceVectorKey))
			{
                const string spacer = " | ";
                var cadPosition = ResourceHelper.Get(typeof(QdbResources), "CadPosition");
				report.ElementStatusInfoHandler[cadPosition] = element =>
				{
					var result = new List<string>();
					var entities = _DataBindingService.GetEntities(element, true);
					foreach (var entity in entities)
					{
						// An entity is shown if it has at least one of the three values. The
						// missing ones are still appended, so the separators keep their positions,
						// for example "a |  | c".
						if (entity != null && !entity.Path.IsRoot &&
						    (entity.HasEntityValue(PartCoordinateKey) ||
						     entity.HasEntityValue(SurfaceVectorKey) ||
						     entity.HasEntityValue(ToleranceVectorKey)))
						{
							var text = new StringBuilder();
							text.Append(entity.GetString(PartCoordinateKey)).Append(spacer);
							text.Append(entity.GetString(SurfaceVectorKey)).Append(spacer);
							text.Append(entity.GetString(ToleranceVectorKey));
							result.Add(text.ToString());
						    continue;
						}
			            // Null, root or value-less entities still add "undefined", so the list
			            // keeps one entry per entity.
			            result.Add(ResourceHelper.Get<Category>("Undefined"));
					}
					return Report.BuildElementInfoHandlerText(result);
				};
				_CurrentStatusInfoHandler.Add(cadPosition);
				alreadyAdded.Add(PartCoordinateKey);
				alreadyAdded.Add(SurfaceVectorKey);
				alreadyAdded.Add(ToleranceVectorKey);
			}

			// process other characteristic attributes
			foreach (var def in configuration.CharacteristicAttributes
				.Where(def => !alreadyAdded.Contains(def.Key)))
			{
				// The loop variable is copied into a local before the lambda captures it.
				var theDefinition = def;
				// The handler is keyed by the attribute description, so two attributes with the
				// same description overwrite each other, and each key adds a name to the removal
				// set.
				report.ElementStatusInfoHandler[theDefinition.Description] = element =>
				{
					var result = new List<string>();
					foreach (var entity in _DataBindingService.GetEntities(element, true))
					{
						// A null entity or an empty value both come out as "undefined".
						string strValue = entity?.GetString(theDefinition.Key) ?? "";
						result.Add((!String.IsNullOrEmpty(strValue)) ? strValue : ResourceHelper.Get<Category>("Undefined"));
					}
					return Report.BuildElementInfoHandlerText(result);
				};
				_CurrentStatusInfoHandler.Add(theDefinition.Description);
			}
			
		}

		/// <summary>
		/// Without a key the variable evaluates to null. Otherwise the key is cast to ushort, so
		/// values outside 0..65535 wrap around.
		/// </summary>
		private string GetAttributeDescription(SystemVar variable, CallingContext context, [I18NDescription("Qdb.AttributeKey.Parameter", typeof(DataProvider))] int? key)
		{
			if (key != null)
				return SharedSystemVarsOperations.GetAttributeKeyDescription(_InspectionPlanService, (ushort)key);

			return null;
		}
        #endregion

	}
}
