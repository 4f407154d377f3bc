/*
 * Loads CAD mesh models attached as raw data and shows them as a colored deviation view on an
 * interactive report element. A data update refreshes the cached mesh source and runs
 * LoadCadModel. That step does not merge anything: it picks a merge strategy, stores it as pending
 * and sets a message. A later call to LoadPendingCadData or LoadPendingCadDataAsync does the merge
 * and computes missing statistics. The result is assigned to CadModel, whose setter brings back
 * the last editor configuration when the new model has the same bounds. Display units are built
 * once per element and let variance values, stored in squared length units, be shown in mm or
 * inch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.MathTools;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Common.Units;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
	[Icon(typeof(CadDeviationAnalysisElement))]
	[I18NTooltip("Tooltip", typeof(CadDeviationAnalysisElement))]
	[I18NDescription("Description", typeof(CadDeviationAnalysisElement))]
	[DataBindingCondition(MultiCharacteristicType.SelectedOnly, true)]
	[PopupMenu(typeof(PopupMenu))]
	[InteractivePresentation(typeof(CadDeviationAnalysisElementViewModel))]
	public class CadDeviationAnalysisElement : InteractiveElement, IRawDataAssetConsumer<RawDataItem>, IColorScaleProvider, INameProvider
	{
		private const string MmUnitTag = "mm";
		private const string InchUnitTag = "inch";
		/// <summary>
		/// Prefixed to a deviation unit to form the variance unit, so "mm" becomes "var_mm"; the
		/// result must equal MmVarianceUnitTag or InchVarianceUnitTag to pass unit validation.
		/// </summary>
		private const string VarianceUnitTagPrefix = "var_";
		private const string MmVarianceUnitTag = "var_mm";
		private const string InchVarianceUnitTag = "var_inch";
		/// <summary>
		/// The wildcard meaning any raw data name; GetOptions turns it into no name filter at all.
		/// </summary>
		private const string DefaultRawDataName = "*";

		/// <summary>
		/// The maximum size in bytes of the sum of all mesh models below which the fast mesh model loading implementation
		/// is used for loading and concatenating the mesh models.
		/// </summary>
		public const int MeshModelThresholdForFastLoading = 256 * 1024 * 1024; // 256 MB

		/// <summary>
		/// The maximum size in bytes of a mesh model part which can be loaded by the model provider.
		/// </summary>
		public const int MaxDisplayableMeshModelSize = 1024 * 1024 * 1024; // 1 GB

		/// <summary>
		/// Used when a single bound characteristic has no upper tolerance, and as the default ±
		/// bound for statistics calculation.
		/// </summary>
		public const double DefaultStatisticsTolerance = 1.0;

		public override bool AllowDesignTimeInterAction => true;

		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IDataBindingService _DataBindingService;
		private readonly IMeasurementService _MeasurementService;
		private readonly IRawDataService _RawDataService;
		/// <summary>
		/// Tracks which mesh models are currently available, their total size and metadata, and
		/// maps each model back to its measurement.
		/// </summary>
		private readonly CachedRawDataMeshModelSource _MeshModelSource;

		private bool _AutoResetView = true;
		/// <summary>
		/// Set by a merge and used by GetNameForValueList to trace a merged value list back to the
		/// model it came from.
		/// </summary>
		private ExtractionRecord<MeshValueList, MeshModel> _CadDataExtractionRecord;
		/// <summary>
		/// Non-null only while a merge has been prepared but not run; HasPendingCadData and
		/// AutoLoadPendingCadData both derive from it.
		/// </summary>
		private MeshModelMerger _PendingCadDataMerger;
		private bool _FetchMultipleCadFiles = true;
		private bool _ShowColorScale = true;
		private bool _ShowDescription = true;
		private bool _ShowControls = true;
		private double _DefaultTolerance = 1.0;
		private string _RawDataName = DefaultRawDataName;
		private string _PendingCadDataMessage;
		private StatisticsDataType _SelectedDataType;
		private CadEditorConfiguration _CadEditorConfiguration = CadEditorConfiguration.Default;
		/// <summary>
		/// Together with _LastValidCadEditorBoundaries, remembers the editor setup of the previous
		/// model so that a reload with identical bounds can restore it.
		/// </summary>
		private CadEditorConfiguration _LastValidCadEditorConfiguration;
		private Rect3F? _LastValidCadEditorBoundaries;
		private MeshModelPart _CadModel;
		private ColorDistribution _ColorDistribution;
		private ColorScheme _DeviationColorScheme;

		public override bool TabStopEnabled { get; }

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public CadDeviationAnalysisElement(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataAssetProvider<RawDataItem> rawDataAssetProvider, IRawDataService rawDataService)
			: base(new UnitSize(80, 80, PageUnit.Mm), AllowedTransformation.All)
		{
			// All services are required; a null argument throws at once instead of failing later
			// during data binding or loading.
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			// The asset provider is not kept as a field; it is only handed to the mesh model
			// source below, so it is validated separately.
			if (rawDataAssetProvider == null)
				throw new ArgumentNullException(nameof(rawDataAssetProvider));

			DataSourcePropertyVisible = true;
			SupportsHyperRefs = false;

			// Passes this element as the consumer, so the source asks GetOptions for the name
			// filter, item count and data source.
			_MeshModelSource = new CachedRawDataMeshModelSource(rawDataAssetProvider, this);

			// The unit converter is built once here from the global unit-of-length setting read at
			// this moment.
			DisplayValueUnitConverter = CreateDisplayValueUnitInfo();
		}

		public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.Measurements;

		/// <summary>
		/// The border is dropped as soon as a model is shown, even if the base would draw one.
		/// </summary>
		public override bool NeedBorder => base.NeedBorder && CadModel is null;

		public MeshModelPart CadModel
		{
			get => _CadModel;
			set
			{
				// Skipping an unchanged value avoids a change notification and keeps the saved
				// configuration untouched.
				if (_CadModel == value)
					return;

				_CadModel = value;
				OnChanged(nameof(CadModel));

				// Clearing the model resets the configuration to Default; the
				// CadEditorConfiguration setter does not store Default as the last valid value, so
				// the remembered setup survives a null model between two loads.
				if (_CadModel is null)
				{
					ClearCadConfiguration();
					return;
				}

				// Restore only when the new model covers exactly the same box as the previous one;
				// for example, reloading the same part with new measurements keeps the user's
				// view, while a different part starts from the current configuration.
				if (_LastValidCadEditorBoundaries != null && _LastValidCadEditorConfiguration != null)
				{
					if (_CadModel.Bounds.Equals(_LastValidCadEditorBoundaries))
						CadEditorConfiguration = _LastValidCadEditorConfiguration;
				}

				// Done after the restore check so that the comparison above still sees the
				// previous model's bounds and configuration.
				_LastValidCadEditorConfiguration = _CadEditorConfiguration;
				_LastValidCadEditorBoundaries = _CadModel.Bounds;
			}
		}

		public CadEditorConfiguration CadEditorConfiguration
		{
			get => _CadEditorConfiguration;
			set
			{
				// Only a real change to a non-default value is remembered, so resets to Default
				// never overwrite the saved setup.
				if (Set(ref _CadEditorConfiguration, value) && value != CadEditorConfiguration.Default)
					_LastValidCadEditorConfiguration = value;
			}
		}

		public bool HasPendingCadData => _PendingCadDataMerger != null;

		/// <summary>
		/// Gets a value indicating whether pending cad data can be loaded automatically, i.e. without allocations in the complexity of O(m · n) or more
		/// (where m is the combined number of vertices across all cad models and n is the size of one mesh value list in vertices).
		/// </summary>
		public bool AutoLoadPendingCadData => _PendingCadDataMerger?.IsLongRunning == false;

		public string PendingCadDataMessage
		{
			get => _PendingCadDataMessage;
			set => Set(ref _PendingCadDataMessage, value);
		}

		[I18NName("Prop.ShowColorScale", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("ShowColorScale", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowColorScale
		{
			get => _ShowColorScale;
			set => Set(ref _ShowColorScale, value);
		}

		[I18NName("Prop.AutoResetView", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("AutoResetView", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool AutoResetView
		{
			get => _AutoResetView;
			set => Set(ref _AutoResetView, value);
		}

		[I18NName("Prop.ShowDescription", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("ShowDescription", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowDescription
		{
			get => _ShowDescription;
			set => Set(ref _ShowDescription, value);
		}

		[I18NName("Prop.ShowControls", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("ShowControls", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowControls
		{
			get => _ShowControls;
			set => Set(ref _ShowControls, value);
		}

		[I18NName("Prop.SelectedDataType", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("SelectedDataType", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[StatisticsEnumPropertyMetadata(ResourceType = typeof(WellKnownDataTypes))]
		public StatisticsDataType SelectedDataType
		{
			get => _SelectedDataType;
			set => Set(ref _SelectedDataType, value);
		}

		[I18NName("Prop.ColorScaleDistribution", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("ColorScaleDistribution", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public ColorDistribution ColorDistribution
		{
			get => _ColorDistribution;
			set => Set(ref _ColorDistribution, value);
		}

		[I18NName("Prop.DevationColorScheme", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("DevationColorScheme", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public ColorScheme DevationColorScheme
		{
			get => _DeviationColorScheme;
			set => Set(ref _DeviationColorScheme, value);
		}

		[I18NName("Prop.FetchMultipleCadFiles", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("FetchMultipleCadFiles", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = false)]
		public bool FetchMultipleCadFiles
		{
			get => _FetchMultipleCadFiles;
			set => Set(ref _FetchMultipleCadFiles, value);
		}

		[I18NName("Prop.RawDataName", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("RawDataName", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = DefaultRawDataName)]
		public string RawDataName
		{
			get => _RawDataName;
			set
			{
				// Null or empty input is stored as "*", so the property never holds an empty name.
				if (string.IsNullOrEmpty(value))
					value = DefaultRawDataName;
				Set(ref _RawDataName, value);
			}
		}

		[I18NName("Prop.DefaultTolerance", typeof(CadDeviationAnalysisElement))]
		[I18NDescription("DefaultTolerance", typeof(CadDeviationAnalysisElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[NumericPropertyMetadata(ResourceType = typeof(CadDeviationAnalysisElement), MinValue = 0, Format = "0.00", ShowText = true, Step = 0.1)]
		[EditorProperty]
		public double DefaultTolerance
		{
			get => _DefaultTolerance;
			set => Set(ref _DefaultTolerance, value);
		}

		[System.ComponentModel.Browsable(false)]
		public DisplayValueUnitConverter DisplayValueUnitConverter { get; }

		/// <summary>
		/// A new provider is created on each call and bound to whatever page the element is on at
		/// that time.
		/// </summary>
		internal IMeshModelProvider CreateMeshModelProvider() => new QdbMeshModelProvider(_RawDataService, Page);

		public double GetTolerance()
		{
			double? tolerance = null;
			// With more than one bound entity no single characteristic applies. A bound characteristic
			// without an upper tolerance falls back to 1.0, not to DefaultTolerance.
			var entities = _DataBindingService.GetEntities(this).ToArray();
			var entity = entities.Length == 1 ? entities[0] : null;
			if (entity != null && entity.Type == InspectionPlanEntity.Characteristic)
			{
				var tolerances = entity.GetTolerances();
				// For example, one bound characteristic with upper tolerance 0.5 gives 0.5, and
				// one without an upper tolerance gives 1.0; two bound entities give
				// DefaultTolerance.
				tolerance = tolerances.UpperTol ?? DefaultStatisticsTolerance;
			}
			return tolerance ?? DefaultTolerance;
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// Interaction with the 3D view is turned off while the report is being designed.
			Enabled = !DesignMode;
		}

		/// <summary>
		/// Data updates only prepare the model; the actual merge waits for an explicit load call.
		/// </summary>
		protected override void DoUpdateData() => LoadCadModel();

		private void LoadCadModel()
		{
			// When the refresh reports false, the current model and any pending merger are left as
			// they are.
			if (!_MeshModelSource.RefreshMeshModels())
				return;

			// From here on the old model and pending state are discarded before anything new is
			// decided, so every path below starts clean.
			ClearPendingCadData();
			CadModel = null;

			if (_MeshModelSource.IsEmpty)
				return;

			// Size is in bytes; for example, 1.5 GB exceeds the 1 GB limit and produces only a
			// message, with no pending merger.
			if (_MeshModelSource.MeshModelSize <= MaxDisplayableMeshModelSize)
			{
				// Fast concatenation is switched on only for sizes above 256 MB, such as 300 MB,
				// together with a message telling the user the size. For 100 MB the flag is false
				// and no message is set.
				bool useFastMeshConcatenation = _MeshModelSource.MeshModelSize > MeshModelThresholdForFastLoading;
				var equalMeshMergeStrategy = new MeshModelMerger(_MeshModelSource.MeshModels, _MeshModelSource.Metadata,
					new EqualMeshMergeStrategy(), useFastMeshConcatenation);

				// try exact merge first
				if (equalMeshMergeStrategy.CanMerge())
				{
					if (useFastMeshConcatenation)
					{
						PendingCadDataMessage = ResourceHelper.Format<CadDeviationAnalysisElement>("MeshModelSizeForFastLoadingExceeded",
							FileSize.BytesToString(_MeshModelSource.MeshModelSize));
					}
					// CanMerge only checks feasibility; the merger is stored and runs later in
					// LoadPendingCadData or LoadPendingCadDataAsync.
					SetPendingCadDataMerger(equalMeshMergeStrategy);
					return;
				}

				// if there is no exact match, try heuristics
				var heuristicalMergeStrategy = new MeshModelMerger(_MeshModelSource.MeshModels, _MeshModelSource.Metadata,
					new HeuristicalMergeStrategy(), true);
				// The heuristic merger is always created with the fast-concatenation flag set,
				// whatever the size. If it cannot merge either, nothing is pending and the message
				// stays empty.
				if (heuristicalMergeStrategy.CanMerge())
				{
					PendingCadDataMessage = ResourceHelper.Get<CadDeviationAnalysisElement>("MergeInfo");
					SetPendingCadDataMerger(heuristicalMergeStrategy);
					return;
				}
			}
			else
			{
				PendingCadDataMessage = ResourceHelper.Format<CadDeviationAnalysisElement>(
					"MaxDisplayableMeshModelSizeExceeded",
					FileSize.BytesToString(_MeshModelSource.MeshModelSize),
					FileSize.BytesToString(MaxDisplayableMeshModelSize));
			}
		}

		/// <summary>
		/// Both dependent properties are announced because they are computed from the merger and
		/// have no fields of their own.
		/// </summary>
		private void SetPendingCadDataMerger(MeshModelMerger merger)
		{
			_PendingCadDataMerger = merger;
			OnChanged(nameof(AutoLoadPendingCadData));
			OnChanged(nameof(HasPendingCadData));
		}

		private void ClearPendingCadData()
		{
			// Uses an empty string, not null, for the cleared message.
			PendingCadDataMessage = "";
			SetPendingCadDataMerger(null);
		}

		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// Outside design mode nothing is drawn here. In design mode the icon is only a
			// placeholder until a model exists.
			if (DesignMode && CadModel is null)
				RenderIcon(dc, IconAttribute.GetIconFor(typeof(CadDeviationAnalysisElement)).IconWpf32);
		}

		private void ClearCadConfiguration()
		{
			CadEditorConfiguration = CadEditorConfiguration.Default;
		}

		/// <summary>
		/// Retrieves an appropriate <see cref="RawDataSourceType"/> based on the inspection plan entities capable for data binding.
		/// </summary>
		/// <returns>The raw data source type.</returns>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the data bound inspection plan entity type is unknown.
		/// </exception>
		private RawDataSourceType GetRawDataSourceFromDataBinding()
		{
			// Without a page there is no binding context to inspect, so no raw data source is
			// requested.
			if (Page is null)
			{
				return RawDataSourceType.None;
			}

			var dataBindingEntityType = GetDataBindingEntityType();
			// Characteristic binding reads raw data attached to values, and part binding reads raw
			// data attached to measurements. Any other type, including a null type, throws.
			switch (dataBindingEntityType)
			{
				case InspectionPlanEntity.Characteristic:
					return RawDataSourceType.Value;
				case InspectionPlanEntity.Part:
					return RawDataSourceType.Measurement;
				default:
					throw new InvalidOperationException($"Unknown inspection plan entity: {dataBindingEntityType}");
			}
		}

		private InspectionPlanEntity? GetDataBindingEntityType()
		{
			var entities = _DataBindingService.GetEntities(this).ToArray();
			// A single bound entity decides directly; with several, the type of their common
			// parent in the inspection plan is used instead.
			if (entities.IsSingle())
				return entities.Single().Type;

			var commonParent = QdbDataProviderHelper.FindCommonParent(entities);
			return _InspectionPlanLookupService.GetEntity(commonParent).Type;
		}

		/// <summary>
		/// Calculates deviation statistics of the cad model concurrently.
		/// </summary>
		/// <param name="tolerance">The cad model's default tolerance.</param>
		/// <param name="dataTypes">The data types to calculate the statistics for.</param>
		public async Task CalculateStatisticsAsync(double tolerance = DefaultStatisticsTolerance, params string[] dataTypes)
		{
			// The current model is replaced by the result, so the CadModel setter runs its bounds
			// comparison again.
			CadModel = await CalculateStatisticsAsync(CadModel, tolerance, dataTypes);
		}

		private async Task<MeshModelPart> CalculateStatisticsAsync(MeshModelPart cadModel, double tolerance = DefaultStatisticsTolerance, params string[] dataTypes)
		{
			return await Task.Run(() =>
			{
				// The tolerance becomes a symmetric band, so 0.2 gives the bounds -0.2 and 0.2.
				// Passing no data types leaves the choice of statistics to the calculator.
				var meshModelPart = StatisticsCalculator.CalculateStatisticsInplace(cadModel, (float)-tolerance, (float)tolerance, dataTypes);

				// The unit of the first deviation list is reused for the derived statistics;
				// without one, the lists keep whatever units the calculator set.
				var deviationUnit = meshModelPart.Metadata.MeshValueEntries.FirstOrDefault(mve => mve.IsDeviation)?.Unit;
				if (string.IsNullOrEmpty(deviationUnit))
					return meshModelPart;

				// Entries and value lists share an index, so each relabeled entry is also
				// rewrapped into the value list at the same position to keep both in step.
				for (var i = 0; i < meshModelPart.Metadata.MeshValueEntries.Length; i++)
				{
					var meshValueEntry = meshModelPart.Metadata.MeshValueEntries[i];
					switch (meshValueEntry.DataType)
					{
						case "standarddeviation":
						case "range":
						case "mean":
						case "maximum":
						case "minimum":
							// These statistics have the same unit as the deviation itself, so "mm"
							// deviations give "mm" means and ranges.
							meshValueEntry = new MeshValueEntry(meshValueEntry.DataType, meshValueEntry.Filename, meshValueEntry.ColorScale, deviationUnit);
							meshModelPart.Metadata.MeshValueEntries[i] = meshValueEntry;
							meshModelPart.MeshValues[i] = new MeshValueList(meshModelPart.MeshValues[i].MeshValues, meshValueEntry);
							break;
						case "variance":
							// Variance is in squared units and gets a prefixed tag such as
							// "var_mm"; if the converter does not know that tag, the calculator's
							// unit is kept.
							var varianceUnit = VarianceUnitTagPrefix + deviationUnit;
							if (DisplayValueUnitConverter.ValidateUnitString(varianceUnit))
							{
								meshValueEntry = new MeshValueEntry(meshValueEntry.DataType, meshValueEntry.Filename, meshValueEntry.ColorScale, varianceUnit);
								meshModelPart.Metadata.MeshValueEntries[i] = meshValueEntry;
								meshModelPart.MeshValues[i] = new MeshValueList(meshModelPart.MeshValues[i].MeshValues, meshValueEntry);
							}
							break;
					}
				}
				return meshModelPart;
			});
		}

		public async Task LoadPendingCadDataAsync(IProgress<double> progress = null, CancellationToken cancellationToken = default)
		{
			// The merger is read once into a local, so a clear of the field during the await does
			// not affect the running merge.
			var merger = _PendingCadDataMerger;
			if (merger is null)
			{
				return;
			}

			try
			{
				// The merge runs on a worker thread and gets the caller's progress and
				// cancellation token.
				var mergeResult = await Task.Run(() => merger.Merge(progress, cancellationToken), cancellationToken);

				var cadModel = mergeResult.Part;
				_CadDataExtractionRecord = mergeResult.ExtractionRecord;

				// Deviation values come with the merge; any other selected type is computed only
				// when the merged model lacks a list of that name.
				if (SelectedDataType != StatisticsDataType.Deviation
					&& !cadModel.ContainsMeshValueList(StatisticsDataTypeConverter.ConvertToString(SelectedDataType)))
				{
					// Uses the element's DefaultTolerance, not GetTolerance, as the ± band.
					cadModel = await CalculateStatisticsAsync(cadModel, DefaultTolerance);
				}

				CadModel = cadModel;
				// Clearing happens only after the new model is set, so HasPendingCadData stays
				// true until the model is available.
				ClearPendingCadData();
			}
			catch (ModelValueMergeException)
			{
				// Only merge failures drop the pending merger; cancellation and other exceptions
				// leave it in place, so loading can be retried.
				ClearPendingCadData();
				throw;
			}
		}

		public void LoadPendingCadData()
		{
			var merger = _PendingCadDataMerger;
			if (merger is null)
			{
				return;
			}

			try
			{
				// The synchronous form merges on the calling thread with no progress or
				// cancellation.
				var mergeResult = merger.Merge();

				var cadModel = mergeResult.Part;
				_CadDataExtractionRecord = mergeResult.ExtractionRecord;

				if (SelectedDataType != StatisticsDataType.Deviation
					&& !cadModel.ContainsMeshValueList(StatisticsDataTypeConverter.ConvertToString(SelectedDataType)))
				{
					// Unlike the async path, statistics are computed in place here without the
					// unit relabeling done in CalculateStatisticsAsync.
					cadModel = StatisticsCalculator.CalculateStatisticsInplace(cadModel, (float)-DefaultTolerance, (float)DefaultTolerance);
				}

				CadModel = cadModel;
				ClearPendingCadData();
			}
			catch (ModelValueMergeException)
			{
				ClearPendingCadData();
				throw;
			}
		}

		#region Serialization

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.WriteBooleanElement("AutoResetView", _AutoResetView);
			node.WriteBooleanElement("ShowControls", _ShowControls);
			node.WriteBooleanElement("ShowColorScale", _ShowColorScale);
			node.WriteBooleanElement("ShowDescription", _ShowDescription);
			node.WriteEnumElement("DevationColorScheme", _DeviationColorScheme);
			node.WriteEnumElement("ColorDistribution", _ColorDistribution);
			node.WriteEnumElement("SelectedDataType", _SelectedDataType);
			node.WriteEnumElement("DataSource", DataSource);
			node.WriteBooleanElement("FetchMultipleCadFiles", _FetchMultipleCadFiles);
			node.WriteStringElement("RawDataName", RawDataName);
			node.WriteDoubleElement("DefaultTolerance", _DefaultTolerance);

			// The configuration is written as a child node so that Deserialize can read it back
			// through the same helper when it meets that node name.
			node.PushNode("CadEditorConfiguration");
			SerializationHelpers.Serialize(node, _CadEditorConfiguration);
			node.PopNode();
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Base properties are tried first. Element names here must match those written by
			// Serialize, including the "DevationColorScheme" spelling, or saved values are not
			// read back.
			if (base.Deserialize(node))
				return true;

			switch (node.Name)
			{
				case "AutoResetView":
					_AutoResetView = node.ReadBooleanElement();
					return true;
				case "ShowControls":
					_ShowControls = node.ReadBooleanElement();
					return true;
				case "ShowColorScale":
					_ShowColorScale = node.ReadBooleanElement();
					return true;
				case "ShowDescription":
					_ShowDescription = node.ReadBooleanElement();
					return true;
				case "SelectedDataType":
					_SelectedDataType = node.ReadEnumElement<StatisticsDataType>();
					return true;
				case "DevationColorScheme":
					_DeviationColorScheme = node.ReadEnumElement<ColorScheme>();
					return true;
				case "ColorDistribution":
					_ColorDistribution = node.ReadEnumElement<ColorDistribution>();
					return true;
				case "DataSource":
					// Sets the data source through the silent setter, and the other cases write
					// fields directly, so loading does not go through the public setters.
					SetDataSourceTypeSilent(DataSourceTypeHelper.Deserialize(node));
					return true;
				case "FetchMultipleCadFiles":
					_FetchMultipleCadFiles = node.ReadBooleanElement();
					return true;
				case "RawDataName":
					_RawDataName = node.ReadStringElement();
					return true;
				case "DefaultTolerance":
					_DefaultTolerance = node.ReadDoubleElement();
					return true;
				case "CadEditorConfiguration":
					_CadEditorConfiguration = SerializationHelpers.Deserialize<CadEditorConfiguration>(node);
					return true;
			}

			// Returning false tells the caller the node belongs to none of this element's
			// properties.
			return false;
		}

		#endregion

		#region Property Customization

		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// Positions are set in order, so a later assignment to the same descriptor replaces an
			// earlier one.
			propertyDescriptors[nameof(DataSource)].EditorProperties.Position = 2;
			propertyDescriptors[nameof(RawDataName)].EditorProperties.Position = 4;
			propertyDescriptors[nameof(FetchMultipleCadFiles)].EditorProperties.Position = 5;
			propertyDescriptors[nameof(DataSource)].EditorProperties.Position = 20;
			propertyDescriptors[nameof(QualityTrafficLightClassificationSettings)].EditorProperties.Position = 40;

			//appearance
			propertyDescriptors[nameof(ShowColorScale)].EditorProperties.Position = 1;
			propertyDescriptors[nameof(ShowDescription)].EditorProperties.Position = 2;
			propertyDescriptors[nameof(ShowControls)].EditorProperties.Position = 3;
			propertyDescriptors[nameof(SelectedDataType)].EditorProperties.Position = 4;
			propertyDescriptors[nameof(DevationColorScheme)].EditorProperties.Position = 5;
			propertyDescriptors[nameof(ColorDistribution)].EditorProperties.Position = 6;

			// Color distribution only has an effect with a color scheme, so the option is hidden
			// when the scheme is None.
			if (DevationColorScheme == ColorScheme.None)
				propertyDescriptors.Remove(nameof(ColorDistribution));

			//misc
			propertyDescriptors[nameof(Border)].EditorProperties.Position = 100;

			// This element offers no background brush setting in the property editor.
			propertyDescriptors.Remove(nameof(BackgroundBrush));
		}

		#endregion

		private static DisplayValueUnitConverter CreateDisplayValueUnitInfo()
		{
			// Variance units are registered in a new repository built on the default one, and that
			// repository belongs to this element's converter.
			var unitRepository = new UnitRepository(UnitRepository.Default);
			var unitParser = new UnitParser(unitRepository);
			var unitConverterService = new UnitConverterService(unitRepository);
			// Both base length units must parse before variance units and their converters are
			// registered; if either fails, only the target unit list below is built.
			if (unitParser.TryParseUnit(MmUnitTag, out var baseMmUnit)
				&& unitParser.TryParseUnit(InchUnitTag, out var baseInchUnit))
			{
				var mmVarianceUnit = new BaseUnit(MmVarianceUnitTag);
				var inchVarianceUnit = new BaseUnit(InchVarianceUnitTag);
				unitRepository.RegisterBaseUnit(mmVarianceUnit, mmVarianceUnit.Identifier);
				unitRepository.RegisterBaseUnit(inchVarianceUnit, inchVarianceUnit.Identifier);

				// add conversion for var_mm to var_inch
				var mmToInch = unitConverterService.GetConverterExpressions(baseMmUnit, baseInchUnit);
				if (mmToInch != null)
				{
					// The new lambda keeps the length converter's parameter and multiplies its
					// body by itself, so if the length converter maps 2 to 0.08, the variance
					// converter maps 2 to 0.0064.
					var mmVarianceToInchVariance = Expression.Lambda<Func<double, double>>(
						Expression.Multiply(mmToInch.Body, mmToInch.Body), mmToInch.Parameters[0]
					);
					unitRepository.RegisterConverter(mmVarianceUnit, inchVarianceUnit, mmVarianceToInchVariance);
				}

				// add conversion for var_inch to var_mm
				var inchToMm = unitConverterService.GetConverterExpressions(baseInchUnit, baseMmUnit);
				if (inchToMm != null)
				{
					var inchVarianceToMmVariance = Expression.Lambda<Func<double, double>>(
						Expression.Multiply(inchToMm.Body, inchToMm.Body), inchToMm.Parameters[0]
					);
					unitRepository.RegisterConverter(inchVarianceUnit, mmVarianceUnit, inchVarianceToMmVariance);
				}
			}

			// define target units
			var targetDisplayUnits = new List<IUnit>();
			// Only mm and inch settings select target units; with any other setting the list stays
			// empty.
			switch (GlobalSettings.Settings.UnitOfLengths)
			{
				case TypeOfMeasureUnit.LengthAsMm:
					if (unitParser.TryParseUnit(MmUnitTag, out var mmUnit))
						targetDisplayUnits.Add(mmUnit);
					if (unitParser.TryParseUnit(MmVarianceUnitTag, out var mmVarianceUnit))
						targetDisplayUnits.Add(mmVarianceUnit);
					break;
				case TypeOfMeasureUnit.LengthAsInch:
					if (unitParser.TryParseUnit(InchUnitTag, out var inchUnit))
						targetDisplayUnits.Add(inchUnit);
					if (unitParser.TryParseUnit(InchVarianceUnitTag, out var inchVarianceUnit))
						targetDisplayUnits.Add(inchVarianceUnit);
					break;
			}

			// The converter shares the parser and repository prepared above, so the var_ tags
			// parse and convert with the rules just registered.
			return new DisplayValueUnitConverter(unitParser, unitConverterService)
			{
				TargetDisplayUnits = targetDisplayUnits.ToArray()
			};
		}

		/// <summary>
		/// Only the raw "deviation" data set gets a color scale from this element, and only when a
		/// scheme is chosen.
		/// </summary>
		public bool CanProvide(MeshModelDataSet dataSet) => DevationColorScheme != ColorScheme.None && dataSet.DataType == "deviation";

		/// <summary>
		/// Sigma is rounded before the scale is built, so the scale steps follow the rounded value.
		/// </summary>
		public ColorScale Provide(MeshModelDataSet dataSet) => ColorScaleFactory.CreateSigmaColorScale((float)PlotBaseHelper.RoundValue(dataSet.Statistics.Sigma), dataSet.DataType, _DeviationColorScheme, _ColorDistribution);

		public string GetNameForValueList(MeshValueList valueList)
		{
			// Names are given only on interactive reports and only for value lists the last merge
			// recorded; otherwise an empty string is returned.
			if (!(Page is InteractiveReport) || _CadDataExtractionRecord is null || !_CadDataExtractionRecord.HasEntry(valueList))
				return "";

			// Resolves the chain from merged list to source model to measurement UUID, and then to
			// the measurement's time.
			var originalSource = _CadDataExtractionRecord.GetOriginalSource(valueList);
			var measurementUuid = _MeshModelSource.GetMeasurementUuidForModel(originalSource);
			if (!measurementUuid.HasValue)
				return "";

			var dataViewItem = _MeasurementService[measurementUuid.Value];
			// The "g" format gives the general short date and time pattern of the current culture;
			// a missing measurement or time yields an empty string.
			return dataViewItem?.Time == null ? "" : dataViewItem.Time.Value.ToString("g");
		}

		public RawDataAssetConsumerOptions<RawDataItem> GetOptions()
		{
			var nameFilter = RawDataName;
			// An empty name or "*" means no name filter, so the wildcard is never turned into a
			// regular expression.
			if (nameFilter == "" || nameFilter == DefaultRawDataName)
				nameFilter = null;

			var rawDataNameFilter = RegExTools.WildcardToRegex(nameFilter, true);

			// With FetchMultipleCadFiles off only one item is requested; null means no limit.
			int? numberOfItems = FetchMultipleCadFiles ? (int?)null : 1;

			// This feature switch forces a single item whatever FetchMultipleCadFiles says.
			if (PiWebFeatureSwitch.IsCmm)
				numberOfItems = 1;

			// This can throw when the bound entity type is neither characteristic nor part.
			var rawDataSource = GetRawDataSourceFromDataBinding();
			return new RawDataOptions(rawDataNameFilter, null, numberOfItems, rawDataSource, DataSource);
		}

		private sealed class StatisticsEnumPropertyMetadataAttribute : EnumPropertyMetadataAttribute
		{
			public StatisticsEnumPropertyMetadataAttribute()
			{
				// Fixes the order in which the data types appear in the property editor, with
				// Deviation first and the capability indices last.
				Order = new object[] { StatisticsDataType.Deviation, StatisticsDataType.Minimum, StatisticsDataType.Maximum, StatisticsDataType.Mean, StatisticsDataType.Range, StatisticsDataType.Variance, StatisticsDataType.StandardDeviation, StatisticsDataType.Cm, StatisticsDataType.Cmk };
			}
			public override string Localize(string name) => WellKnownDataTypes.GetDescription(name);
		}
	}
}
