using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement
{
	/// <summary>
	/// Ranks measurements by their largest absolute out-of-tolerance limit usage across the
	/// entities from the data binding source. Update must run before sorting. It fetches those
	/// entities and resets the per-view cache; until then the entity list is empty and every view
	/// yields null. CalcValue computes a view's usage once and serves it from the cache afterwards.
	/// Equality also requires the same entities in the same order.
	/// </summary>
	public class ToleranceUsageMeasurementComparer : MeasurementComparer
	{
		private readonly IDataBindingService _DataBindingService;
		private readonly ISettingsService _SettingsService;
		private IReadOnlyList<IInspectionPlanEntity> _Entities;
		/// <summary>
		/// The cache holds null results too, so a view without usable values is not recomputed. It
		/// lasts until Update replaces it.
		/// </summary>
		private Dictionary<IMeasurementView, double?> _CachedToleranceUsages = new Dictionary<IMeasurementView, double?>();

		public ToleranceUsageMeasurementComparer(IDataBindingService dataBindingService, ISettingsService settingsService)
		{
			// Missing services are rejected here instead of failing later in CalcValue or Update.
			this._DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			this._SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			this._Entities = new List<IInspectionPlanEntity>();
		}

		/// <summary>
		/// The label is a fixed resource and ignores the lookup service.
		/// </summary>
		public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService) => ResourceHelper.Get(typeof(MeasurementComparer), "OutOfTolerance");

		protected override object CalcValue(IMeasurementView view)
		{
			if (view == null)
				return null;

			if (this._CachedToleranceUsages.TryGetValue(view, out var toleranceUsage))
				return toleranceUsage;

			// Values without a number and usages without a result are dropped, and signs are
			// removed. Usages of -0.4 and 1.2 become 0.4 and 1.2.
			var usageArray = (
				from e in this._Entities
				from v in view[e.Uuid]
				select v).Where(value => value != null && value.Value.HasValue)
				.Select(value => value.Characteristic.GetLimitUsage(value.Value, WellKnownToleranceLimits.OutOfTolerance, this._SettingsService.ToleranceLimitsConfiguration)
				).Where(usage => usage.HasValue)
				.Select(usage => Math.Abs(usage.Value))
				.ToArray();

			// Max throws on an empty sequence. Without values, toleranceUsage keeps the null left
			// by the failed lookup.
			if (usageArray.Length > 0)
				toleranceUsage = usageArray.Max();
			this._CachedToleranceUsages[view] = toleranceUsage;

			return toleranceUsage;
		}

		public override void Update(IDataBindingSource dataBindingSource)
		{
			// A fresh dictionary drops usages computed against the previous entity list.
			this._CachedToleranceUsages = new Dictionary<IMeasurementView, double?>();
			this._Entities = this._DataBindingService.GetEntities(dataBindingSource, false);
		}

		public override bool Equals(object obj)
		{
			// SequenceEqual is order-sensitive, so the same entities in a different order are not
			// equal.
			return obj is ToleranceUsageMeasurementComparer c && base.Equals(obj) && this._Entities.SequenceEqual(c._Entities);
		}

		public override int GetHashCode() => base.GetHashCode();
	}
}
