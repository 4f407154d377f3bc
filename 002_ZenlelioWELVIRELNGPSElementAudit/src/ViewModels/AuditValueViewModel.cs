/*
 * Wraps one AuditValue as a grid row and pairs it with the bundle it came from and the measurement
 * view model whose attributes fill the measurement columns. The constructors take the bundle and
 * measurement either raw or already wrapped. Passing an existing AuditBundleDataViewModel lets all
 * rows of a bundle share one instance. Functions and Outliers are not set by any constructor;
 * callers assign them after construction.
 */
extern alias Rest;

using System;
using Rest::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
   public class AuditValueViewModel : ViewModelBase<AuditValue>
   {
      private MeasurementViewModel _Measurement;
      private AuditBundleDataViewModel _BundleData;
      private OutlierListViewModel _Outliers;

      /// <summary>
      /// Names of the weighted audit functions behind this value; the outlier list is filtered to
      /// these names.
      /// </summary>
      public string[] Functions { get; set; }

      /// <summary>
      /// Null when no outlier info was found for the measurement or when the fetch failed.
      /// </summary>
      public OutlierListViewModel Outliers
      {
         get { return _Outliers; }
         set
         {
            Set(ref _Outliers, value);
         }
      }

      /// <summary>
      /// Creates a new bundle view model and a new measurement view model for this row alone.
      /// </summary>
      public AuditValueViewModel(AuditValue model, AuditBundleData bundleData, SimpleMeasurement measurement, AbstractInspectionPlanModel inspectionPlan)
         : base(model)
      {
         _BundleData = new AuditBundleDataViewModel(bundleData);
         _Measurement = new MeasurementViewModel(measurement, inspectionPlan);
      }

      /// <summary>
      /// Reuses the given bundle view model but creates a new measurement view model.
      /// </summary>
      public AuditValueViewModel(AuditValue model, AuditBundleDataViewModel bundleData, SimpleMeasurement measurement, AbstractInspectionPlanModel inspectionPlan)
         : base(model)
      {
         _BundleData = bundleData;
         _Measurement = new MeasurementViewModel(measurement, inspectionPlan);
      }

      /// <summary>
      /// Reuses the given measurement view model but creates a new bundle view model.
      /// </summary>
      public AuditValueViewModel(AuditValue model, AuditBundleData bundleData, MeasurementViewModel measurement)
         : base(model)
      {
         _BundleData = new AuditBundleDataViewModel(bundleData);
         _Measurement = measurement;
      }

      public AuditValueViewModel(AuditValue model, AuditBundleDataViewModel bundleData, MeasurementViewModel measurement)
         : base(model)
      {
         _Measurement = measurement;
         _BundleData = bundleData;
      }

      public MeasurementViewModel Measurement
      {
         get => _Measurement;
         private set => Set(ref _Measurement, value);
      }

      public AuditBundleDataViewModel BundleData
      {
         get => _BundleData;
         private set => Set(ref _BundleData, value);
      }

      #region Model Wrappers

      /// <summary>
      /// These wrappers read Model on every get and raise no change notification of their own.
      /// </summary>
      public double Value => Model.Value;
      public double DisplayValue => Model.DisplayValue;
      public Int32 Outlier => Model.Outlier;
      public Int32 MissingMeasuringPoints => Model.MissingMeasPoints;
      public Int32 ActualMeasPoints => Model.ActualMeasPoints;
      public Int32 OutOfTolerance => Model.OutOfTolerance;

      public AuditValueStatus Status => Model.Status;

      #endregion Model Wrappers
   }
}
