using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Security;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	#region public class StatisticDataProviderSystemVars

	/// <summary>
	///     The <see cref="StatisticDataProviderSystemVars" /> provides system variables which count the inspection plan entities
	///     bound on the current page or to the current data provider.
	/// </summary>
	public class StatisticDataProviderSystemVars
	{
		#region readonly members
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly Data.Qdb.DataBindingService.IDataBindingService _DataBindingService;
		private readonly IInstanceResolver _InstanceResolver;
		#endregion

		#region constructors
		/// <summary>
		///     Create an instance of <see cref="StatisticDataProviderSystemVars" /> class.
		/// </summary>
		/// <param name="inspectionPlanService">An <see cref="IInspectionPlanService" /> object is used access to the inspectionplan entities.</param>
		/// <param name="dataBindingService">A data binding service object is used to get the entities bound to the elements of a page.</param>
		/// <param name="instanceResolver">An <see cref="IInstanceResolver" /> object is used to resolve the data provider of the calling context.</param>
		public StatisticDataProviderSystemVars(IInspectionPlanService inspectionPlanService, Data.Qdb.DataBindingService.IDataBindingService dataBindingService, IInstanceResolver instanceResolver)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
		}
		#endregion

		#region public methods
		/// <summary>
		///     Provides the system variables and their value.
		/// </summary>
		/// <returns>The category and the collection of the provided <see cref="SystemVar" />s.</returns>
		public (SystemVarCategory, ISystemVarCollection) GetSystemVars()
		{
			// The collection stays empty when no inspection plan configuration is loaded, so
			// callers still get the category but no variables.
			SystemVarCollection systemVars = new SystemVarCollection();
			// All five variables are registered only together, because each one reads plan
			// entities that depend on a loaded configuration.
			if (_InspectionPlanService.Configuration is not null)
			{
				// This variable and the next are kept only so that old reports still resolve, and
				// are flagged as legacy so they can be told apart from the session-based counts
				// below.
				systemVars.Add(
					ParameterSystemVarBuilder.Build(new Zenlelio.WELVIREL.NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.CharacteristicCount",
						ReportingSystemVarCategories.DataProvider,
						ResourceHelper.Get(typeof(DataProvider), "CharacteristicCount"),
						SystemVarMeasurementDataType.None)
					{
						// Marks the variable as legacy, unlike the newer variables, which get a
						// category group instead.
						IsLegacySystemVar = true
					},
						GetCharacteristicsCountPerPage)
				);

				systemVars.Add(
					ParameterSystemVarBuilder.Build(new Zenlelio.WELVIREL.NGPS.SystemVariables.DataProviderSystemVar("Deprecated.Qdb.CharacteristicButLeavesOnlyCount",
						ReportingSystemVarCategories.DataProvider,
						ResourceHelper.Get(typeof(DataProvider), "CharacteristicButLeavesOnlyCount"),
						SystemVarMeasurementDataType.None)
					{
						IsLegacySystemVar = true
					},
						GetCharacteristicsLeafCountPerPage)
				);

				// The three session-based variables share Priority6000, so they are grouped
				// together within the data provider category.
				systemVars.Add(
					ParameterSystemVarBuilder.Build(new Zenlelio.WELVIREL.NGPS.SystemVariables.DataProviderSystemVar("Qdb.InspectionPlanEntities.Count",
						ReportingSystemVarCategories.DataProvider,
						ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntities.Count"),
						SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
					{
						CategoryGroup = SystemVarOrderAttribute.Priority6000
					},
						GetBoundEntitiesCount)
				);

				systemVars.Add(
					ParameterSystemVarBuilder.Build(new Zenlelio.WELVIREL.NGPS.SystemVariables.DataProviderSystemVar("Qdb.InspectionPlanEntities.CharacteristicCount",
						ReportingSystemVarCategories.DataProvider,
						ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntities.CharacteristicCount"),
						SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
					{
						CategoryGroup = SystemVarOrderAttribute.Priority6000
					},
						GetCharacteristicsCount)
				);

				systemVars.Add(
					ParameterSystemVarBuilder.Build(new Zenlelio.WELVIREL.NGPS.SystemVariables.DataProviderSystemVar("Qdb.InspectionPlanEntities.LeafCharacteristicCount",
						ReportingSystemVarCategories.DataProvider,
						ResourceHelper.Get(typeof(DataProvider), "Qdb.InspectionPlanEntities.LeafCharacteristicCount"),
						SystemVarMeasurementDataType.MeasurementValuesIfFiltered)
					{
						CategoryGroup = SystemVarOrderAttribute.Priority6000
					},
						GetLeafCharacteristicCount)
				);
			}
			// The Statistic subcategory is returned even when the collection is empty.
			return new ValueTuple<SystemVarCategory, ISystemVarCollection>(ReportingSystemVarSubCategories.Statistic, systemVars);
		}
		#endregion

		/// <summary>
		///     Get the count of characteristics which have data bindings on the current page.
		/// </summary>
		/// <param name="variable">The current <see cref="SystemVar" /> to get the value of.</param>
		/// <param name="context">The <see cref="CallingContext"/> from which the system variable was called.</param>
		/// <returns>
		///     The count of characteristics which have data bindings on the current page.
		///     <para>If searching for the page is not possible, null will be returned.</para>
		/// </returns>
		[Obsolete("This method is used by deprecated system variable and should not be used!")]
		private int? GetCharacteristicsCountPerPage(SystemVar variable, CallingContext context)
		{
			// A context without a page yields null rather than zero, so "not on a page" stays
			// distinct from "nothing bound".
			if (CallingContextHelper.ExtractPage(context) is not { } page) return null;
			// Elements are searched recursively, and one characteristic bound to several elements
			// is counted once by Distinct, which relies on the entity's equality.
			return ElementFinder.FindAll<Element.Element>(page, true).SelectMany(elem => _DataBindingService.GetEntities(elem, false))
				.Where(entity => entity is not null && !entity.Path.IsRoot && entity.Path.Type == InspectionPlanEntity.Characteristic)
				.Distinct()
				.Count();
		}

		/// <summary>
		///     Get the count of characteristics without children which have data bindings on the current page.
		/// </summary>
		/// <param name="variable">The current <see cref="SystemVar" /> to get the value of.</param>
		/// <param name="context">The <see cref="CallingContext"/> from which the system variable was called.</param>
		/// <returns>
		///     The count of characteristics without children which have data bindings on the current page.
		///     <para>If searching for the page is not possible, null will be returned.</para>
		/// </returns>
		[Obsolete("This method is used by deprecated system variable and should not be used!")]
		private int? GetCharacteristicsLeafCountPerPage(SystemVar variable, CallingContext context)
		{
			// Unlike the plain count, elements without a data binding are skipped before asking
			// the binding service for entities.
			if (CallingContextHelper.ExtractPage(context) is not { } page) return null;
			// HasChildren may return a state other than NoChildren, and only the explicit
			// NoChildren state counts as a leaf.
			return ElementFinder.FindAll<Element.Element>(page, true).Where(elem => elem.DataBinding is { })
				.SelectMany(elem => _DataBindingService.GetEntities(elem, false))
				.Where(entity =>
					entity is not null
					&& !entity.Path.IsRoot
					&& entity.Path.Type == InspectionPlanEntity.Characteristic
					&& _InspectionPlanService.HasChildren(entity.Path) == InspectionPlanEntityChildrenState.NoChildren)
				.Distinct()
				.Count();
		}

		/// <summary>
		///     Get the count of all bound InspectionPlanEntities which are bound entities to the current session.
		/// </summary>
		/// <param name="variable">The current <see cref="SystemVar" /> to get the value of.</param>
		/// <param name="context">The <see cref="CallingContext"/> from which the system variable was called.</param>
		/// <returns>
		///     The count of bound InspectionPlanEntities.
		///     <para>If the session cannot be found, or fetching the entities fails, null will be returned.</para>
		/// </returns>
		private int? GetBoundEntitiesCount(SystemVar variable, CallingContext context)
		{
			// A context without a resolvable data provider yields null, not zero.
			if (CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context) is not { } systemVarDataProvider) return null;
			// Any exception while fetching entities turns into null, so a failing source shows as
			// an empty value instead of breaking report evaluation.
			try
			{
				// No Distinct is applied here, so this counts whatever the provider returns,
				// duplicates included.
				return systemVarDataProvider.GetEntities(true, false).Count;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		///     Get the count of all bound characteristic InspectionPlanEntities which are bound entities to the current session.
		/// </summary>
		/// <param name="variable">The current <see cref="SystemVar" /> to get the value of.</param>
		/// <param name="context">The <see cref="CallingContext"/> from which the system variable was called.</param>
		/// <returns>
		///     The count of bound InspectionPlanEntities.
		///     <para>If the session cannot be found, null will be returned.</para>
		/// </returns>
		private int? GetCharacteristicsCount(SystemVar variable, CallingContext context)
		{
			// There is no try/catch here, so an exception from GetEntities propagates to the
			// caller, unlike GetBoundEntitiesCount.
			if (CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context) is not { } systemVarDataProvider) return null;
			// This filters on e.Type, while the leaf count and the page counts filter on
			// Path.Type.
			return systemVarDataProvider.GetEntities(true, false).Where(e => !e.Path.IsRoot && e.Type == InspectionPlanEntity.Characteristic).Distinct().Count();
		}

		/// <summary>
		///     Get the count of all bound characteristic without children InspectionPlanEntities which are bound entities to the current session.
		/// </summary>
		/// <param name="variable">The current <see cref="SystemVar" /> to get the value of.</param>
		/// <param name="context">The <see cref="CallingContext"/> from which the system variable was called.</param>
		/// <returns>
		///     The count of bound characteristics without children InspectionPlanEntities.
		///     <para>If the session cannot be found, null will be returned.</para>
		/// </returns>
		private int? GetLeafCharacteristicCount(SystemVar variable, CallingContext context)
		{
			if (CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context) is not { } systemVarDataProvider) return null;
			// Each remaining entity triggers one HasChildren lookup.
			return systemVarDataProvider.GetEntities(true, false)
				.Where(entity => !entity.Path.IsRoot && entity.Path.Type == InspectionPlanEntity.Characteristic && _InspectionPlanService.HasChildren(entity.Path) == InspectionPlanEntityChildrenState.NoChildren)
				.Distinct()
				.Count();
		}
	}
	#endregion
}
