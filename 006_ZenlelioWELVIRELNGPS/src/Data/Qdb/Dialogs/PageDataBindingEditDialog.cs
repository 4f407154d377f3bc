/*
 * Lets the user edit a page's data binding through two tabs: a characteristic filter control and a
 * characteristic comparer control. The constructor checks the element, builds the UI and resolves
 * the base page. Only when the element's inspection plan service is connected does it seed both
 * controls from the page root's data binding and subscribe to their Changed events. Each such
 * event runs ApplyChanges, which writes the edited values straight back into the binding and
 * refreshes the page.
 */
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;


namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    /// <exclude/>
    public partial class PageDataBindingEditDialog : Form
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PageDataBindingEditDialog"/> class.
        /// </summary>
        /// <param name="element">Element.</param>
        public PageDataBindingEditDialog(Element.Element element)
        {
            // A missing Page is rejected with the same exception as a null element, because the
            // base page is needed below.
            if ((element == null) || (element.Page == null))
            {
                throw new ArgumentNullException(nameof(element), @"element can not be null!");
            }

            InitializeComponent();
            Globals.Globals.ApplyDefaultControlFont(this);

            _Page = element.Page.GetBasePage();

            // With no connected service the controls stay uninitialized and no Changed handlers
            // are attached, so ApplyChanges is never called.
            if ((element.InspectionPlanService != null) && element.InspectionPlanService.IsConnected)
            {
                InspectionPlan.Filter.Filter inspectionPlanFilter = _Page.PageRoot.DataBinding.InspectionPlanFilter;
                // Only CharacteristicFilterEntry items from PlotDataFilters are handed to the
                // filter control.
                CharacteristicFilterEntry[] characteristicFilterEntries = _Page.PageRoot.DataBinding.PlotDataFilters
                    .OfType<CharacteristicFilterEntry>()
                    .ToArray();

                _CharacteristicFilterControl.Initialize(element.InspectionPlanService.InspectionPlanModel, inspectionPlanFilter, characteristicFilterEntries);
                _CharacteristicFilterControl.Changed += (a, b) => ApplyChanges();

                _CharacteristicComparerControl.Initialize(_Page.PageRoot.DataBinding);
                _CharacteristicComparerControl.Changed += (a, b) => ApplyChanges();
            }
        }

        #endregion

        #region Methods

        private void ApplyChanges()
        {
            this._Page.PageRoot.DataBinding.InspectionPlanFilter = this._CharacteristicFilterControl.InspectionPlanFilter;
            // If the page has no Report, both services are passed as null.
            CharacteristicFilterEntry[] valueFilters = this._CharacteristicFilterControl.GetValueFilters(this._Page.Report?.ServiceContainer.GetInstance<IInspectionPlanLookupService>(), this._Page.Report?.ServiceContainer.GetInstance<ISettingsService>());
            // A null result from the control sets PlotDataFilters to null rather than to an empty
            // array.
            this._Page.PageRoot.DataBinding.PlotDataFilters = valueFilters != null ? valueFilters.ToArray<IPlotDataFilter>() : null;
            this._Page.PageRoot.DataBinding.CharacteristicComparer = this._CharacteristicComparerControl.CharacteristicComparer;
            this._Page.PageRoot.DataBinding.InspectionPlanComparer = this._CharacteristicComparerControl.InspectionPlanComparer;

            // The binding is already updated at this point, so a page without a Report keeps the
            // changes but gets no refresh.
            this._Page.Report?.UpdatePage(this._Page, new Notifier(), CancellationToken.None);
        }

        #endregion

        #region Fields

        private Page _Page;

        #endregion
    }
}
