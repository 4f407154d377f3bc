/*
 * Copies sorting and filter settings from the data binding of the element that fires the hyperlink
 * onto the page root's data binding, or opens an edit dialog for that element instead. When
 * InteractiveFilterDialog is set, ExecuteAsync only shows PageDataBindingEditDialog. Otherwise it
 * runs the three Apply helpers, each checking PageFilterType for its own flag and copying only the
 * matching comparers or filters, and then asks the page to update. Serialize and Deserialize
 * persist both settings, and Description picks its display text from them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	/// <summary>
	///   Permit to apply the filters and sorting of an element's data binding on a Page
	/// </summary>
	[I18NDescription("Name", typeof(PageDataBindingHyperRefAction))]
	[I18NCategory("Category", typeof(PageDataBindingHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(PageDataBindingHyperRefActionViewModel), typeof(PageDataBindingHyperRefActionEditor))]
	public class PageDataBindingHyperRefAction : HyperRefAction
	{
	    /// <summary>
	    /// Defaults to true, so a new action opens the dialog and ignores PageFilterType until this
	    /// is set to false, in code or by Deserialize.
	    /// </summary>
	    public bool InteractiveFilterDialog { get; set; } = true;

		public PageDataBindingHyperRefAction()
		{
		}

        public PageDataBindingHyperRefActionType PageFilterType { get; set; }

		/// <inheritdoc />
		public override string Description
		{
			get
			{
			    // With either of these settings no single copy choice describes the action, so the
			    // generic localized name is shown; otherwise the localized text of the
			    // PageFilterType value is used.
			    if (PageFilterType == PageDataBindingHyperRefActionType.ApplyAll || InteractiveFilterDialog)
			    {
			        return ResourceHelper.Get<PageDataBindingHyperRefAction>("Name");
			    }

			    var converter = new LocalizableEnumConverter(typeof(PageDataBindingHyperRefActionType));
			    return converter.ConvertToString(PageFilterType);
			}
		}

		/// <inheritdoc />
		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				if (InteractiveFilterDialog)
				{
					// The dialog is disposed after it closes, and this path returns at once
					// without touching the page root or requesting an update.
					using (var pageDataBindingEditDialog = new PageDataBindingEditDialog(context.OwnerElement))
					{
						pageDataBindingEditDialog.ShowDialog();
					}

					return Task.FromResult(true);
				}

				// apply page filter
				var pageRootDataBinding = context.Page.PageRoot.DataBinding;
				var dataBindingSource = context.OwnerElement;

				// Each helper tests PageFilterType on its own, so any combination of flags copies
				// any mix of sorting and filters.
				ApplyCharacteristicSorting(pageRootDataBinding, dataBindingSource);
				ApplyMeasurementSorting(pageRootDataBinding, dataBindingSource);
				ApplyCharacteristicAndMeasurmentFilter(pageRootDataBinding, dataBindingSource);

				// Called only after all assignments, so the page is asked to update once with the
				// new binding.
				context.Page.RequestUpdate(true);
			}
			catch (Exception exception)
			{
				// A failure is logged, then rethrown as a new Exception whose message holds
				// Description and the innermost exception's message, with the original kept as the
				// inner exception.
				Log.Error(ResourceHelper.Format<PageDataBindingHyperRefAction>("HyperRefError_Message", Description, exception.GetBaseException().Message), exception);
				throw new Exception(ResourceHelper.Format<PageDataBindingHyperRefAction>("HyperRefError_Message", Description, exception.GetBaseException().Message), exception);
			}

			return Task.FromResult(true);
		}

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// The element names come from nameof, so renaming either property changes the stored
			// name, and Deserialize would no longer match data saved before.
			node.WriteBooleanElement(nameof(InteractiveFilterDialog), InteractiveFilterDialog);
			node.WriteEnumElement(nameof(PageFilterType), PageFilterType);
		}

		/// <inheritdoc />
		public override bool Deserialize(IReadableNode node)
		{
			// The base class gets the first chance at each node; only nodes it does not handle are
			// matched here, and unknown names return false.
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
			    case nameof(InteractiveFilterDialog):
			        InteractiveFilterDialog = node.ReadBooleanElement();
			        return true;
			    case nameof(PageFilterType):
			        PageFilterType = node.ReadEnumElement<PageDataBindingHyperRefActionType>();
			        return true;
			    default:
				    return false;
			}
		}

		/// <inheritdoc />
		public override string ToString(Element.Element ownerElement)
		{
			return Description;
		}

        private void ApplyCharacteristicSorting(Data.DataBinding.DataBinding pageRootDataBinding, IDataBindingSource dataBindingSource)
        {
            if (EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyCharacteristicSorting))
            {
                // The inspection plan and characteristic comparers are copied as a pair from the
                // source binding, replacing whatever the page root had.
                pageRootDataBinding.InspectionPlanComparer = dataBindingSource.DataBinding.InspectionPlanComparer;
                pageRootDataBinding.CharacteristicComparer = dataBindingSource.DataBinding.CharacteristicComparer;
            }
        }

        private void ApplyMeasurementSorting(Data.DataBinding.DataBinding pageRootDataBinding, IDataBindingSource dataBindingSource)
        {
            if (EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyMeasurementSorting))
            {
                pageRootDataBinding.MeasurementComparer = dataBindingSource.DataBinding.MeasurementComparer;
            }
        }

        private void ApplyCharacteristicAndMeasurmentFilter(Data.DataBinding.DataBinding pageRootDataBinding, IDataBindingSource dataBindingSource)
        {
            // The combined case is tested first, since either single-flag test would also match
            // when both flags are set. The page root's plot data filters are replaced wholesale:
            // for a source list [c1, m1, x], with one Characteristic, one Measurement and one
            // other filter, both flags give [c1, m1], while the measurement flag alone gives [m1].
            if (EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyCharacteristicFilter) && EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyMeasurementFilter))
            {
                pageRootDataBinding.InspectionPlanFilter = dataBindingSource.DataBinding.InspectionPlanFilter;
                pageRootDataBinding.PlotDataFilters = dataBindingSource.DataBinding.PlotDataFilters.Where(f => f.FilterType == PlotDataFilterType.Characteristic || f.FilterType == PlotDataFilterType.Measurement).ToArray();
            }
            else if (EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyCharacteristicFilter))
            {
                pageRootDataBinding.InspectionPlanFilter = dataBindingSource.DataBinding.InspectionPlanFilter;
                pageRootDataBinding.PlotDataFilters = dataBindingSource.DataBinding.PlotDataFilters.Where(f => f.FilterType == PlotDataFilterType.Characteristic).ToArray();
            }
            else if (EnumerationExtensions.Has(PageFilterType, PageDataBindingHyperRefActionType.ApplyMeasurementFilter))
            {
                // Only measurement plot filters are copied here; the page root's
                // InspectionPlanFilter keeps its current value.
                pageRootDataBinding.PlotDataFilters = dataBindingSource.DataBinding.PlotDataFilters.Where(f => f.FilterType == PlotDataFilterType.Measurement).ToArray();
            }
        }
    }
}
