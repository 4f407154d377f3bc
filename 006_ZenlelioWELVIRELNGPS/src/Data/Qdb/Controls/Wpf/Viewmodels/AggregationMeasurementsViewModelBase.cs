/*
 * Presents the aggregation settings of a search criteria model to the UI. Reads and writes go
 * straight through Model.AggregationMeasurementsSettings. Interval entries are looked up in
 * catalog 100 of the inspection plan. Each setter that changes a value raises its property
 * notification and then Model.RaiseChanged(this). The model's Changed event flows back through
 * ModelOnChanged, which skips changes this instance raised itself. Subscribing happens in the
 * constructor, and Cleanup must be called to detach from the model.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using static Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogCollectionExtensions;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using static Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AggregationMeasurementsViewModelBase<T> : ViewModelBase<T> where T : class, ISearchCriteriaDescription, new()
    {
        #region Properties

        public bool IsAggregationIntervalApplicable
        {
            get
            {
                // Every strategy except Specific allows an aggregation interval, which is why this
                // is refreshed whenever the model reports an outside change.
                return Model.SearchStrategy != MeasurementSearchStrategy.Specific;
            }
        }

        public IEnumerable<CatalogEntry> AvailableAggregationIntervals
        {
            get
            {
                var result = new List<CatalogEntry>();

                if (_InspectionPlanModel != null)
                {
                    // Without a plan or without this catalog, the result stays empty. Otherwise
                    // the four entries are added in a fixed order, and the list passes through
                    // FilterNull before it is returned.
                    var catalog = _InspectionPlanModel.Catalogs.GetCatalogue(100, _InspectionPlanModel.Configuration);

                    if (catalog != null)
                    {
                        result.Add(catalog[(short)WellKnownCatalogEntries.Measurement.AggregationInterval.Investigation]);
                        result.Add(catalog[(short)WellKnownCatalogEntries.Measurement.AggregationInterval.Batch]);
                        result.Add(catalog[(short)WellKnownCatalogEntries.Measurement.AggregationInterval.Order]);
                        result.Add(catalog[(short)WellKnownCatalogEntries.Measurement.AggregationInterval.Part]);
                    }
                }

                return result.FilterNull();
            }
        }

        public CatalogEntry AggregationInterval
        {
            get
            {
                CatalogEntry result = null;

                if (_InspectionPlanModel != null)
                {
                    var catalog = _InspectionPlanModel.Catalogs.GetCatalogue(100, _InspectionPlanModel.Configuration);

                    // Returns null when there is no plan, no catalog, or aggregation is inactive.
                    if (catalog != null && AggregationMeasurementsSettings.IsActive)
                    {
                        result = catalog[(short)AggregationMeasurementsSettings.AggregationInterval];
                    }
                }

                return result;
            }
            set
            {
                // Null is rejected even when the write itself would be skipped.
                if (value == null)
                {
                    throw new ArgumentException($"{nameof(AggregationInterval)} must not be null.");
                }

                if (_InspectionPlanModel != null && AggregationMeasurementsSettings.IsActive)
                {
                    // The catalog key is cast through ushort to the interval enum. While
                    // aggregation is inactive, the assignment is silently ignored.
                    AggregationMeasurementsSettings.AggregationInterval = (WellKnownCatalogEntries.Measurement.AggregationInterval)(ushort)value.Key;
                    RaisePropertyChanged(nameof(AggregationInterval));
                    Model.RaiseChanged(this);
                }
            }
        }

        public IEnumerable<AggregatedValueSelectionType> AvailableAggregationValueSelectionTypes
        {
            get
            {
                return Enum.GetValues(typeof(AggregatedValueSelectionType)).OfType<AggregatedValueSelectionType>().ToArray();
            }
        }

        public AggregatedValueSelectionType SelectedValueSelectionType
        {
            get
            {
                // An inactive setting always reports All, and the setter ignores writes until the
                // setting is active.
                if (AggregationMeasurementsSettings.IsActive == false)
                {
                    return AggregatedValueSelectionType.All;
                }

                return AggregationMeasurementsSettings.AggregatedValueSelectionType;
            }
            set
            {
                if (AggregationMeasurementsSettings.IsActive == false || AggregationMeasurementsSettings.AggregatedValueSelectionType == value)
                {
                    return;
                }

                AggregationMeasurementsSettings.AggregatedValueSelectionType = value;
                RaisePropertyChanged(nameof(SelectedValueSelectionType));
                Model.RaiseChanged(this);
            }
        }

        public AggregationMeasurementsSettings AggregationMeasurementsSettings
        {
            get
            {
                return Model.AggregationMeasurementsSettings;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // The checks short-circuit in order, so both VerifyConfiguration calls only run
                // once the plan and its Configuration are known to be non-null.
                return Model.AggregationMeasurementsSettings.IsActive && _InspectionPlanModel != null && _InspectionPlanModel.Configuration != null
                    && VerifyConfiguration.IsMeasurementAggregationSupported(_InspectionPlanModel.Configuration) &&
                    VerifyConfiguration.CheckAggregationIntervalCatalog(_InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
            }
        }

        public virtual bool IsInheritingAggregationMeasurementsSettings => false;

        #endregion

        #region c-tor

        protected AggregationMeasurementsViewModelBase(T model, AbstractInspectionPlanModel inspectionPlanModel)
            : base(model)
        {
            // An inspection plan model that is not connected is rejected before anything is stored
            // or subscribed.
            if (inspectionPlanModel.IsConnected == false)
            {
                throw new ArgumentException("InspectionPlanModel must be initialized.", nameof(inspectionPlanModel));
            }

            _InspectionPlanModel = inspectionPlanModel;

            // Subscribing keeps this instance reachable from the model until Cleanup removes the
            // handler.
            model.Changed += ModelOnChanged;
        }

        #endregion

        #region Commands

        public override void Cleanup()
        {
            base.Cleanup();

            Model.Changed -= ModelOnChanged;
        }

        #endregion

        #region private methods

        private readonly AbstractInspectionPlanModel _InspectionPlanModel;

        private void ModelOnChanged(object sender, ChangeRaisedEventArgs args)
        {
            // Setters here raise Changed with this as sender, so echoing those changes back would
            // be redundant.
            if (ReferenceEquals(args.RaisedBy, this))
            {
                return;
            }

            RaisePropertyChanged(nameof(IsAggregationIntervalApplicable));
        }

        #endregion
    }
}
