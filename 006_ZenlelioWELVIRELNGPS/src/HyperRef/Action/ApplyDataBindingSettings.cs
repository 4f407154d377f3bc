/*
 * Builds a snapshot of a binding source's data binding, along with four flags saying which parts
 * of it should be applied. The constructor queries the source once, copies each filter and
 * comparer through the instance resolver, and stores the result in a read-only DataBinding
 * property. Callers then read the Use flags to decide which pieces to take, and IsEmpty to skip an
 * empty binding.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	using System;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Data;
	using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
	using Zenlelio.WELVIREL.PiWeb.Common.Components;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	/// <summary>
	///     Define the data binding to apply.
	/// </summary>
	public class ApplyDataBindingSettings
	{
		#region Constructors
		public ApplyDataBindingSettings(IInstanceResolver instanceResolver, IDataBindingSource bindingSource, bool useMultiType = true, bool useDataNames = true, bool useInspectionPlanFilter = true, bool useAdvancedFilter = true)
		{
			if (instanceResolver == null)
			{
				throw new ArgumentNullException(nameof(instanceResolver));
			}

			if (bindingSource == null)
			{
				throw new ArgumentNullException(nameof(bindingSource));
			}

			// The data names and the multi-type flag both come from this one result, so they stay
			// consistent with each other.
			var dataNames = bindingSource.GetResultingDataNames();
			// Only the last inspection plan filter is kept; if the source has no filters, the
			// binding gets a null filter.
			var inspectionPlanFilter = bindingSource.GetInspectionPlanFilters().LastOrDefault();
			var characteristicComparer = bindingSource.GetCharacteristicComparer();
			var inspectionPlanComparer = bindingSource.GetInspectionPlanComparer();

			// Each filter and comparer is cloned through the resolver, so these settings hold
			// their own copies rather than the source's objects; a missing filter or comparer
			// stays null.
			this.DataBinding = new DataBinding(dataNames.DataNames)
			{
				MultiType = dataNames.MultiType,
				InspectionPlanFilter = inspectionPlanFilter != null ? inspectionPlanFilter.Clone(instanceResolver) : null,
				PlotDataFilters = bindingSource.GetPlotDataFilters().Select((IPlotDataFilter f) => f.Clone(instanceResolver)).ToArray(),
				CharacteristicComparer = characteristicComparer != null ? characteristicComparer.Clone(instanceResolver) : null,
				InspectionPlanComparer = inspectionPlanComparer != null ? bindingSource.GetInspectionPlanComparer().Clone(instanceResolver) : null
			};

			// The flags are stored as given and do not alter the DataBinding itself; each defaults
			// to true.
			this.UseMultiType = useMultiType;
			this.UseDataNames = useDataNames;
			this.UseInspectionPlanFilter = useInspectionPlanFilter;
			this.UseAdvancedFilter = useAdvancedFilter;
		}
		#endregion

		#region Public Properties
		public DataBinding DataBinding { get; }

		/// <summary>
		///     Gets a value indicating if the data names should be applied.
		/// </summary>
		public bool UseDataNames { get; }

		/// <summary>
		///     Gets a value indicating if the inspection plan filter should be applied.
		/// </summary>
		public bool UseInspectionPlanFilter { get; }

		/// <summary>
		///     Gets a value indicating if the multi type setting should be applied.
		/// </summary>
		public bool UseMultiType { get; }

		public bool UseAdvancedFilter { get; }
		/// <summary>
		/// Delegates to DataBinding.IsNullOrEmpty on the binding built in the constructor.
		/// </summary>
		public bool IsEmpty => DataBinding.IsNullOrEmpty(this.DataBinding);
		#endregion
    }
}
