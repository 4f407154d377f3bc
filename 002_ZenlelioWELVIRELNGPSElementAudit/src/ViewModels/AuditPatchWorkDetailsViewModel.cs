/*
 * Builds a grid of audit grades for the chosen audit functions across a set of bundles, optionally
 * limited to one part, and exports that grid to Excel. Initialize runs once: it stores its inputs
 * and calls Refresh. Refresh builds one row per original measurement, fetches outlier info,
 * creates the measurement attribute columns and selects the first row. Assigning AuditValues
 * replaces the default collection view, which reapplies the ascending sort on SortPropertyPath;
 * SortCommand changes that path. Export copies the rows into a cached DataTable of fixed audit
 * columns plus attribute columns and passes it to ExcelExporter, reporting failures through
 * Notifications.
 */
extern alias Rest;

using GalaSoft.MvvmLight.CommandWpf;
using Rest::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
   public class AuditPatchWorkDetailsViewModel : ViewModelBase
   {
      /// <summary>
      /// Used only to record failures of the outlier fetch, at debug level.
      /// </summary>
      private static readonly ILog Log = LogManager.GetLogger("AuditPatchWorkDetailsViewModel");
      private readonly IInspectionPlanService _InspectionPlanService;
      private readonly IRawDataService _RawDataService;
      /// <summary>
      /// Maps attribute keys to the export table's measurement columns; it is filled when
      /// _DataTable is first created and looked up for each attribute on every export.
      /// </summary>
      private readonly AttributeGridHelperTable _MeasurementsColumnTable = new AttributeGridHelperTable();

      /// <summary>
      /// Fixed export columns. Rows are filled through each column's Ordinal at export time, so
      /// they stay aligned after the key 53 attribute column is moved to position 0.
      /// </summary>
      private readonly DataColumn _PartDataColumn = new DataColumn("Part");
      private readonly DataColumn _BundleDataColumn = new DataColumn("Bundle");
      private readonly DataColumn _AuditGradeDataColumn = new DataColumn("AuditGrade", typeof(double));
      private readonly DataColumn _MPCountDataColumn = new DataColumn("MPCount", typeof(Int32));
      private readonly DataColumn _MissingDataColumn = new DataColumn("Missing", typeof(Int32));
      private readonly DataColumn _OOTDataColumn = new DataColumn("OOT", typeof(Int32));
      private readonly DataColumn _OutlierDataColumn = new DataColumn("Outlier", typeof(Int32));

      private AuditBundleData[] _Bundles;
      /// <summary>
      /// Starts empty so that FunctionNames is never null.
      /// </summary>
      private String[] _FunctionNames = new String[0];
      private bool _GroupFunctions;
      private PathInformation _Part;

      private ObservableCollection<AuditValueViewModel> _AuditValues;
      private ObservableCollection<DataGridColumnViewModel> _MeasurementColumns;
      private int _TabIndex;
      private AuditValueViewModel _SelectedValue;
      /// <summary>
      /// Default sort is ascending on measurement attribute key 53, the same key that Refresh moves
      /// to the first grid column.
      /// </summary>
      private String _SortPropertyPath = "Measurement[53].Value";
      private ICollectionView _AuditValuesView;
      /// <summary>
      /// Created on the first export and reused afterwards; later exports only replace rows, so the
      /// columns reflect the configuration at the time of the first export.
      /// </summary>
      private DataTable _DataTable;
      /// <summary>
      /// Makes Initialize a one-time call; later calls are ignored and cannot replace the bundles,
      /// part or brushes.
      /// </summary>
      private bool _IsInitialized;

      public AuditPatchWorkDetailsViewModel(IInspectionPlanService inspectionPlanService, IRawDataService rawDataService)
      {
         _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
         _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));

         Notifications = new NotificationCollection();
      }

      /// <summary>
      /// A null part keeps rows from every part. Null entries in bundles are skipped, but the array
      /// itself is iterated once connected. settings is read without a check, so it must be
      /// non-null.
      /// </summary>
      public void Initialize(String[] functionNames, AuditBundleData[] bundles, bool groupFunctions, PathInformation part, AuditPatchWorkDetailsSettings settings)
      {
         if (_IsInitialized)
            return;
         _IsInitialized = true;

         _Bundles = bundles;
         _FunctionNames = functionNames ?? new String[0];
         _GroupFunctions = groupFunctions;
         _Part = part;
         // Refresh returns early when the plan service is not connected; AuditValues is then
         // null until Export rebuilds it, and the sort view and selection are not set.
         Refresh();

         RedBackgroundBrush = new SolidColorBrush(settings.RedBackgroundColor);
         YellowBackgroundBrush = new SolidColorBrush(settings.YellowBackgroundColor);
         GreenBackgroundBrush = new SolidColorBrush(settings.GreenBackgroundColor);
         RedTextBrush = new SolidColorBrush(settings.RedTextColor);
         YellowTextBrush = new SolidColorBrush(settings.YellowTextColor);
         GreenTextBrush = new SolidColorBrush(settings.GreenTextColor);
      }

      public ICommand CloseCommand => new RelayCommand(Close);
      public ICommand ShowDetailsCommand => new RelayCommand(ShowDetails);
      public ICommand ExportCommand => new RelayCommand(Export);
      /// <summary>
      /// The command parameter becomes SortPropertyPath; an empty or whitespace path clears all
      /// sorting.
      /// </summary>
      public ICommand SortCommand => new RelayCommand<string>(sort => SortPropertyPath = sort);

      public Brush RedBackgroundBrush { get; private set; }
      public Brush YellowBackgroundBrush { get; private set; }
      public Brush GreenBackgroundBrush { get; private set; }
      public Brush RedTextBrush { get; private set; }
      public Brush YellowTextBrush { get; private set; }
      public Brush GreenTextBrush { get; private set; }

      public IMessenger Messenger => MessengerInstance;

      public ICollectionView AuditValuesView
      {
         get => _AuditValuesView;
         // A new view has no sort descriptions of its own, so the current SortPropertyPath is
         // applied as soon as it is assigned.
         private set { if (Set(ref _AuditValuesView, value)) RefreshSorting(); }
      }

      public String[] FunctionNames
      {
         get => _FunctionNames;
         private set => Set(ref _FunctionNames, value ?? new String[0]);
      }

      public PathInformation Part
      {
         get => _Part;
         private set => Set(ref _Part, value);
      }

      public ObservableCollection<AuditValueViewModel> AuditValues
      {
         get => _AuditValues;
         private set
         {
            if (!Set(ref _AuditValues, value))
               return;
            // GetDefaultView returns the shared default view for this collection, so the sort
            // applied here affects every control bound directly to AuditValues.
            AuditValuesView = CollectionViewSource.GetDefaultView(AuditValues);
         }
      }

      public ObservableCollection<DataGridColumnViewModel> MeasurementColumns
      {
         get => _MeasurementColumns;
         private set => Set(ref _MeasurementColumns, value);
      }

      public int TabIndex
      {
         get { return _TabIndex; }
         set { Set(ref _TabIndex, value); }
      }

      public AuditValueViewModel SelectedValue
      {
         get { return _SelectedValue; }
         set { Set(ref _SelectedValue, value); }
      }

      public String SortPropertyPath
      {
         get => _SortPropertyPath;
         private set { if (Set(ref _SortPropertyPath, value)) RefreshSorting(); }
      }

      public CatalogCollection Catalogs => _InspectionPlanService.Catalogs;

      public Configuration Configuration => _InspectionPlanService.Configuration;

      public NotificationCollection Notifications { get; set; }

      /// <summary>
      /// AuditValues is assigned before the columns and the selection. SelectedValue becomes the
      /// first row, or null when no row was built.
      /// </summary>
      private void Refresh()
      {
         if (!_InspectionPlanService.IsConnected)
            return;

         AuditValues = BuildAuditValueViewModels();

         // One column per configured measurement attribute; each column reads its cell from a row
         // through GetMeasurement.
         var columnViewModels = _InspectionPlanService.Configuration.MeasurementAttributes
            .Select(x => new AttributeColumnViewModel(x, "Measurement", true, null, GetMeasurement))
            .ToList();

         // Example: if key 53 is the third column, it is removed and inserted at index 0, and the
         // others keep their relative order.
         var characteristicDisplayName = columnViewModels.FirstOrDefault(column => column.AttributeDefinition.Key == 53);
         if (characteristicDisplayName != null)
         {
            columnViewModels.Remove(characteristicDisplayName);
            columnViewModels.Insert(0, characteristicDisplayName);
         }

         MeasurementColumns = new ObservableCollection<DataGridColumnViewModel>(columnViewModels);
         SelectedValue = AuditValues.FirstOrDefault();
      }

      /// <summary>
      /// For each non-null bundle and each value collection matching Part, computes a merged or
      /// averaged value from the weighted audit functions. Collections with no value or no
      /// measurement are skipped. Each original measurement becomes its own row, so a grouped
      /// measurement of three originals yields three rows sharing one AuditValue and one bundle
      /// view model.
      /// </summary>
      private ObservableCollection<AuditValueViewModel> BuildAuditValueViewModels()
      {
         var inspectionPlanModel = _InspectionPlanService.InspectionPlanModel;
         var measurements = new List<GroupedMeasurement>();
         var valueViewModels = new ObservableCollection<AuditValueViewModel>();

         foreach (var bundle in _Bundles)
         {
            if (bundle == null)
               continue;

            var bundleViewModel = new AuditBundleDataViewModel(bundle);
            foreach (var collection in bundle.Values)
            {
               // Relies on PathInformation's != operator for the part match.
               if (Part != null && collection.Part != Part)
                  continue;

               // Functions are resolved per bundle against its build phase; names it does not
               // know, and unweighted functions, are dropped. The remaining names later filter
               // each row's outlier list.
               var auditFunctions = FunctionNames.Select(name => bundle.BuildPhase.GetAuditFunction(name)).Where(func => func != null && func.IsWeighted).ToList();
               var functionNames = auditFunctions.Select(f => f.Name).ToArray();
               var value = _GroupFunctions ? collection.GetMergedAuditValue(auditFunctions) : collection.GetAverageAuditValue(auditFunctions);
               if (value == null)
                  continue;

               // The status is computed against this bundle's build phase before the value is
               // shared by the rows.
               value.UpdateStatus(bundle.BuildPhase);
               var measurement = collection.Measurement;
               if (collection.Measurement == null)
                  continue;

               // Grouped measurements are collected so outlier info can be fetched in one call
               // after the loop.
               measurements.Add(measurement);
               foreach (var simpleMeasurement in measurement.OriginalMeasurements)
               {
                  var measurementViewModel = new MeasurementViewModel(simpleMeasurement.ToSimpleMeasurement(), inspectionPlanModel);
                  var valueViewModel = new AuditValueViewModel(value, bundleViewModel, measurementViewModel) { Functions = functionNames };
                  valueViewModels.Add(valueViewModel);
               }
            }
         }

         // A failed fetch is logged and swallowed: the rows are still returned, with Outliers left
         // null.
         try
         {
            var outlierInfos = AuditHelper.FetchOutlierInfos(_RawDataService, measurements);
            foreach (var valueViewModel in valueViewModels)
            {
               var measurementUuid = valueViewModel.Measurement.Uuid;
               // Rows whose measurement Uuid has no entry keep Outliers null.
               var outlierInfo = outlierInfos.GetValue(measurementUuid);
               if (outlierInfo != null)
                  valueViewModel.Outliers = new OutlierListViewModel(outlierInfo, valueViewModel.Functions);
            }
         }
         catch (Exception ex)
         {
            Log.Debug($"An error occurred while fetching outlier data: {ex.Message}", ex);
         }

         return valueViewModels;
      }

      /// <summary>
      /// Cell accessor for the attribute columns; items that are not AuditValueViewModel yield
      /// null.
      /// </summary>
      private static IAttributeValueProviderViewModel GetMeasurement(object item)
      {
         return (item as AuditValueViewModel)?.Measurement;
      }

      private void ShowDetails()
      {
         // Switches the view to the tab at index 1.
         TabIndex = 1;
      }

      private void Close()
      {
         var message = new CloseViewMessage(true);
         MessengerInstance.Send(message);
      }

      /// <summary>
      /// Keeps at most one sort description, always ascending. It does nothing until a view exists;
      /// the AuditValuesView setter then applies any path set earlier.
      /// </summary>
      private void RefreshSorting()
      {
         if (AuditValuesView == null)
            return;

         AuditValuesView.SortDescriptions.Clear();
         if (!String.IsNullOrWhiteSpace(SortPropertyPath))
            AuditValuesView.SortDescriptions.Add(new SortDescription(SortPropertyPath, ListSortDirection.Ascending));
      }

      private void Export()
      {
         // Does nothing while the plan service is disconnected.
         if (!_InspectionPlanService.IsConnected)
            return;

         if (AuditValues == null)
            Refresh();

         AbstractInspectionPlanModel inspectionPlanModel = _InspectionPlanService.InspectionPlanModel;

         if (_DataTable == null)
         {
            _DataTable = new DataTable();
            _DataTable.Clear();
            _DataTable.Constraints.Clear();
            _DataTable.Columns.Clear();
            _MeasurementsColumnTable.Clear();

            _DataTable.Columns.AddRange(new[] { _PartDataColumn, _BundleDataColumn, _AuditGradeDataColumn, _MPCountDataColumn, _MissingDataColumn, _OOTDataColumn, _OutlierDataColumn });

            var descriptions = new List<AbstractAttributeDefinition>();
            // With a disconnected model, only the fixed audit columns are created.
            if (inspectionPlanModel.IsConnected)
               descriptions.AddRange(inspectionPlanModel.Configuration.MeasurementAttributes);

            GridExHelper.CreateDataColumns(descriptions, _MeasurementsColumnTable, _DataTable, true);
            // Moving this column to position 0 shifts the fixed columns right by one, which is why
            // rows are written by Ordinal rather than by a fixed index.
            _MeasurementsColumnTable.GetColumn(53)
               ?.SetOrdinal(0);
         }

         // Bulk load: rows from the previous export are removed, then every current row is added
         // before EndLoadData.
         _DataTable.BeginLoadData();
         _DataTable.Rows.Clear();
         // Distinct parts across the exported rows, used only to choose the export name.
         var parts = new HashSet<PathInformation>();
         // AuditValues was rebuilt above if Refresh had run while disconnected.
         foreach (var valueViewModel in AuditValues)
         {
            // Cells that are not written below stay null.
            var row = new object[_DataTable.Columns.Count];
            row[_PartDataColumn.Ordinal] = valueViewModel.Model.Part;
            row[_BundleDataColumn.Ordinal] = valueViewModel.BundleData.DisplayName;
            row[_AuditGradeDataColumn.Ordinal] = valueViewModel.Model.DisplayValue;
            row[_MPCountDataColumn.Ordinal] = valueViewModel.Model.ActualMeasPoints;
            row[_MissingDataColumn.Ordinal] = valueViewModel.Model.MissingMeasPoints;
            row[_OOTDataColumn.Ordinal] = valueViewModel.Model.OutOfTolerance;
            row[_OutlierDataColumn.Ordinal] = valueViewModel.Model.Outlier;

            // Attributes with no matching column, such as keys absent from the configuration when
            // the table was built, are skipped.
            foreach (var attribute in valueViewModel.Measurement.Model.Attributes)
            {
               var column = _MeasurementsColumnTable.GetColumn(attribute.Key);
               if (column != null)
               {
                  // Converts the attribute value to the column's DataType using the model's
                  // configuration and catalogs.
                  row[column.Ordinal] = GridExHelper.ConvertValue(attribute, column.DataType, attribute.Key, inspectionPlanModel.Configuration, inspectionPlanModel.Catalogs);
               }
            }

            _DataTable.Rows.Add(row);
            parts.Add(valueViewModel.Model.Part);
         }
         _DataTable.EndLoadData();

         try
         {
            // partName is used only when parts.IsSingle() holds; with rows from two parts it is
            // null.
            var partName = parts.IsSingle() ? parts.First().Name : null;
            ExcelExporter.Export(Messenger, _DataTable, partName);
         }
         catch (Exception ex)
         {
            // Export errors are shown to the user as the innermost exception's message instead of
            // being thrown.
            Notifications.Error(ex.GetBaseException()
               .Message);
         }
      }
   }
}
