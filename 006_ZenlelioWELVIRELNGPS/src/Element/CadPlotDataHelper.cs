using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Prepares plot data for the display on a CAD model: the characteristics that have a CAD
	/// location become CAD points, and their measured values are summed up per characteristic
	/// (range data) and per position (the value with the largest tolerance usage).
	/// </summary>
	public class CadPlotDataHelper
	{
		#region members

		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly ISettingsService _SettingsService;

		#endregion

		#region constructors

		public CadPlotDataHelper(IInspectionPlanLookupService inspectionPlanLookupService, ISettingsService settingsService, PlotData plotData)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			if (plotData == null)
				throw new ArgumentNullException(nameof(plotData));

			CreateCharacteristicPoints(plotData);
			CreateRangeData(plotData);
			PosAndDirToMaxTolUsageMap = CreateMaxToleranceUsageMap(point => Tuple.Create(point.Position, point.Direction));
			PosToMaxTolUsageMap = CreateMaxToleranceUsageMap(point => point.Position);
		}

		#endregion

		#region properties

		/// <summary>
		/// The CAD point of each characteristic with a CAD location, in the order of the plot
		/// data's characteristics. The tag of a point is its characteristic.
		/// </summary>
		public Dictionary<PathInformation, CadPoint> CharacteristicPoints { get; } = new Dictionary<PathInformation, CadPoint>();

		/// <summary>
		/// The measured values of each characteristic point that has any.
		/// </summary>
		public Dictionary<PathInformation, CadPointRangeData> CharacteristicToRangeDataMap { get; } = new Dictionary<PathInformation, CadPointRangeData>();

		/// <summary>
		/// For each distinct position and direction, the value with the largest absolute tolerance
		/// usage of all characteristics there; the key is the first point at that place.
		/// </summary>
		public Dictionary<CadPoint, CadPointDataItem> PosAndDirToMaxTolUsageMap { get; }

		/// <summary>
		/// As <see cref="PosAndDirToMaxTolUsageMap"/>, but by position alone.
		/// </summary>
		public Dictionary<CadPoint, CadPointDataItem> PosToMaxTolUsageMap { get; }

		/// <summary>
		/// Whether any characteristic point has a measured value.
		/// </summary>
		public bool HasMeasurements => CharacteristicToRangeDataMap.Count > 0;

		/// <summary>
		/// Whether a characteristic point with measured values has no direction, so directional
		/// visualizations cannot show it.
		/// </summary>
		public bool DirectionMissing => CharacteristicToRangeDataMap.Keys.Any(path => !CharacteristicPoints[path].Direction.HasValue);

		#endregion

		#region methods

		/// <summary>
		/// Sets the status of every value by the given traffic light classification: by the
		/// tolerance usage thresholds for a tolerance usage classification, else by the status of
		/// the value. A red and green light shows no yellow; a warning counts as green there.
		/// </summary>
		public void UpdateStatusFlags(QualityTrafficLightClassificationSettings settings)
		{
			foreach (var item in CharacteristicToRangeDataMap.Values.SelectMany(range => range.Items))
			{
				var status = item.DataItem.PageStatus;
				if (settings != null)
				{
					if (settings.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage && item.TolUsage.HasValue)
					{
						var usage = Math.Abs(item.TolUsage.Value);
						status = usage > settings.RedRangeThreshold
							? PageStatusFlag.Error
							: usage > settings.YellowRangeThreshold ? PageStatusFlag.Warning : PageStatusFlag.Ok;
					}

					if (settings.Colors == QualityTrafficLightColors.RedGreen && status == PageStatusFlag.Warning)
						status = PageStatusFlag.Ok;
				}

				item.Status = status;
			}
		}

		private void CreateCharacteristicPoints(PlotData plotData)
		{
			var characteristics = plotData.Characteristics?.Items ?? new IInspectionPlanEntity[0];
			foreach (var characteristic in characteristics)
			{
				if (characteristic?.Path == null || CharacteristicPoints.ContainsKey(characteristic.Path))
					continue;

				var entity = _InspectionPlanLookupService.GetEntity(characteristic.Path) ?? characteristic;
				var location = entity.GetCadLocation();
				if (!location.HasValue)
					continue;

				var category = entity.GetCategory();
				CharacteristicPoints.Add(characteristic.Path, new CadPoint(DataTreeNode.GetCategoryColorWpf(category), location.Value, entity.GetCadDirection(), category, entity));
			}
		}

		private void CreateRangeData(PlotData plotData)
		{
			var limitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;
			foreach (var point in CharacteristicPoints)
			{
				var items = plotData.DataBundles
					.SelectMany(bundle => bundle[point.Key])
					.Where(item => item.Value.HasValue && !double.IsNaN(item.Value.Value))
					.Select(item => new CadPointDataItem(item))
					.ToArray();

				if (items.Length > 0)
					CharacteristicToRangeDataMap.Add(point.Key, new CadPointRangeData(items, limitsConfiguration));
			}
		}

		private Dictionary<CadPoint, CadPointDataItem> CreateMaxToleranceUsageMap<TKey>(Func<CadPoint, TKey> placeOf)
		{
			var result = new Dictionary<CadPoint, CadPointDataItem>();
			var keyPoints = new Dictionary<TKey, CadPoint>();

			foreach (var point in CharacteristicPoints)
			{
				if (!CharacteristicToRangeDataMap.TryGetValue(point.Key, out var rangeData))
					continue;

				var place = placeOf(point.Value);
				if (!keyPoints.TryGetValue(place, out var keyPoint))
				{
					keyPoints.Add(place, keyPoint = point.Value);
					result.Add(keyPoint, rangeData.MaxToleranceUsage);
				}
				else if (CadPointDataItem.HasLargerToleranceUsage(rangeData.MaxToleranceUsage, result[keyPoint]))
				{
					result[keyPoint] = rangeData.MaxToleranceUsage;
				}
			}

			return result;
		}

		#endregion

		#region class CadPointDataItem

		/// <summary>
		/// One measured value of a CAD point.
		/// </summary>
		public class CadPointDataItem
		{
			public CadPointDataItem(MeasurementDataItem dataItem)
			{
				DataItem = dataItem ?? throw new ArgumentNullException(nameof(dataItem));
				Status = dataItem.PageStatus;
			}

			public MeasurementDataItem DataItem { get; }

			/// <summary>
			/// The signed tolerance usage in percent: 100 at the upper limit, -100 at the lower one.
			/// </summary>
			public double? TolUsage => DataItem.ToleranceUsage * 100.0;

			/// <summary>
			/// The traffic light status; the status of the value until
			/// <see cref="CadPlotDataHelper.UpdateStatusFlags"/> sets it.
			/// </summary>
			public PageStatusFlag Status { get; internal set; }

			/// <summary>
			/// Whether <paramref name="item"/> uses more of its tolerance than <paramref name="other"/>;
			/// a value without tolerance usage uses less than any other.
			/// </summary>
			internal static bool HasLargerToleranceUsage(CadPointDataItem item, CadPointDataItem other)
			{
				if (!item.TolUsage.HasValue)
					return false;

				return !other.TolUsage.HasValue || Math.Abs(item.TolUsage.Value) > Math.Abs(other.TolUsage.Value);
			}
		}

		#endregion

		#region class CadPointRangeData

		/// <summary>
		/// The measured values of one characteristic: the single value, or the smallest, largest
		/// and mean value of several, with the nominal value and the red and yellow range limits
		/// (relative to the nominal value).
		/// </summary>
		public class CadPointRangeData
		{
			public CadPointRangeData(CadPointDataItem[] items, ToleranceLimitsConfiguration limitsConfiguration)
			{
				if (items == null || items.Length == 0)
					throw new ArgumentException("At least one value is needed.", nameof(items));

				Items = items;
				SingleValue = items.Length == 1 ? items[0] : null;
				Minimum = items.OrderBy(item => item.DataItem.Value.Value).First();
				Maximum = items.OrderByDescending(item => item.DataItem.Value.Value).First();
				MeanValue = items.Average(item => item.DataItem.Value.Value);
				MaxToleranceUsage = items.Aggregate((max, item) => CadPointDataItem.HasLargerToleranceUsage(item, max) ? item : max);

				var first = items[0].DataItem;
				Nominal = first.Nominal ?? 0.0;
				RedRangeLimit = limitsConfiguration == null ? first.Tolerance : first.GetLimits(limitsConfiguration.RedRangeLimit);
				YellowRangeLimit = limitsConfiguration == null ? Tolerance.Unbounded : first.GetLimits(limitsConfiguration.YellowRangeLimit);
			}

			internal CadPointDataItem[] Items { get; }

			public int Count => Items.Length;

			/// <summary>
			/// The value, where there is only one; null otherwise.
			/// </summary>
			public CadPointDataItem SingleValue { get; }

			public CadPointDataItem Minimum { get; }

			public CadPointDataItem Maximum { get; }

			public CadPointDataItem MaxToleranceUsage { get; }

			public double? MeanValue { get; }

			public double Nominal { get; }

			public Tolerance RedRangeLimit { get; }

			public Tolerance YellowRangeLimit { get; }
		}

		#endregion
	}
}
