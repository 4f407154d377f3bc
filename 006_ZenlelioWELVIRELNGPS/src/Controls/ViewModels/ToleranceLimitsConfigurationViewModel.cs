/*
 * Presents four limit sets (tolerance, warning, control and scrap) as an ordered collection and
 * edits the configuration's range and usage settings. Each set is wrapped in its own view model,
 * and the collection starts sorted by each set's stored Order. When items are later added to the
 * collection, each wrapper's position is written back as its Order, so a rearranged collection
 * persists as the new order. The remaining properties write straight into the configuration and
 * raise change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    /// <summary>
    /// Holds the state/view for tab control and is the datacontext for the tab control
    /// </summary>
    public class ToleranceLimitsConfigurationViewModel : ViewModelBase<ToleranceLimitsConfiguration>
    {
        public ObservableCollection<ToleranceLimitsViewModel> ToleranceLimitsViewModels { get; } = new ObservableCollection<ToleranceLimitsViewModel>();

        private ToleranceLimitsViewModel _ToleranceViewModel;
        private ToleranceLimitsViewModel _WarningLimitsViewModel;
        private ToleranceLimitsViewModel _ControlLimitsViewModel;
        private ToleranceLimitsViewModel _ScrapLimitsViewModel;

        public ICollectionView Limits { get; private set; }

        public ToleranceLimitsConfigurationViewModel(ToleranceLimitsConfiguration configuration, IInspectionPlanLookupService inspectionPlanLookupService,
            IMessenger messenger = null)
            : base(configuration, messenger)
        {
            _ToleranceViewModel = new ToleranceLimitsViewModel(Model.ToleranceLimits, inspectionPlanLookupService, messenger);
            _WarningLimitsViewModel = new ToleranceLimitsViewModel(Model.WarningLimits, inspectionPlanLookupService, messenger);
            _ControlLimitsViewModel = new ToleranceLimitsViewModel(Model.ControlLimits, inspectionPlanLookupService, messenger);
            _ScrapLimitsViewModel = new ToleranceLimitsViewModel(Model.ScrapLimits, inspectionPlanLookupService, messenger);
            // Sorted by stored Order before the handler is attached, so these initial adds do not
            // rewrite any Order.
            foreach (var tolerance in new[] { _ToleranceViewModel, _WarningLimitsViewModel, _ControlLimitsViewModel, _ScrapLimitsViewModel }.OrderBy(l => l.Model.Order))
            {
                ToleranceLimitsViewModels.Add(tolerance);
            }
            ToleranceLimitsViewModels.CollectionChanged += ToleranceLimitsViewModels_CollectionChanged;
        }

        public WellKnownToleranceLimits YellowRangeLimit
        {
            get { return Model.YellowRangeLimit; }
            set
            {
                // Written through to the model with no equality check, so every assignment raises
                // a notification.
                Model.YellowRangeLimit = value;
                RaisePropertyChanged("YellowRangeLimit");
            }
        }

        public WellKnownToleranceLimits RedRangeLimit
        {
            get { return Model.RedRangeLimit; }
            set
            {
                Model.RedRangeLimit = value;
                RaisePropertyChanged("RedRangeLimit");
            }
        }

        /// <summary>
        /// Lists every value of the enum for selection.
        /// </summary>
        public IEnumerable<WellKnownToleranceLimits> AvailableToleranceLimits { get { return Enum.GetValues(typeof(WellKnownToleranceLimits)).OfType<WellKnownToleranceLimits>(); } }

        public IEnumerable<ToleranceUsageMode> AvailableToleranceUsageModeValues
        {
            get { return Enum.GetValues(typeof(ToleranceUsageMode)).Cast<ToleranceUsageMode>(); }
        }

        public ToleranceUsageMode ToleranceUsageMode
        {
            get { return Model.ToleranceUsageMode; }
            set
            {
                Model.ToleranceUsageMode = value;
                RaisePropertyChanged("ToleranceUsageMode");
            }
        }

        /// <summary>
        /// Only Add actions rewrite Order, and a wrapper currently absent from the collection gets
        /// -1. Example: if the scrap set is removed and re-added at position 0, the Add gives scrap
        /// 0 and shifts the other three to 1 to 3.
        /// </summary>
        private void ToleranceLimitsViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                Model.ToleranceLimits.Order = ToleranceLimitsViewModels.IndexOf(_ToleranceViewModel);
                Model.ControlLimits.Order = ToleranceLimitsViewModels.IndexOf(_ControlLimitsViewModel);
                Model.WarningLimits.Order = ToleranceLimitsViewModels.IndexOf(_WarningLimitsViewModel);
                Model.ScrapLimits.Order = ToleranceLimitsViewModels.IndexOf(_ScrapLimitsViewModel);
            }
            RaisePropertyChanged("ToleranceLimitsViewModels_CollectionChanged");
        }

        /// <summary>
        /// Unsubscribing here ends the write-back of Order.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            ToleranceLimitsViewModels.CollectionChanged -= ToleranceLimitsViewModels_CollectionChanged;
        }
    }
}
