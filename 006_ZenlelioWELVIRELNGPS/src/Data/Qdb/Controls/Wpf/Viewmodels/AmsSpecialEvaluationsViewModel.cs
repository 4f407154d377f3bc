/*
 * Exposes the AMS-specific configuration modes for grouping and deviation display on top of the
 * shared special-evaluation view model, and writes them straight into the
 * AmsSearchCriteriaDescriptionProxy model. Changing either mode updates the model, notifies
 * bindings that every property changed and raises the model's own change event. Only the grouping
 * mode also reloads grouping settings from the model.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class AmsSpecialEvaluationsViewModel : SpecialEvaluationsViewModelBase<AmsSearchCriteriaDescriptionProxy> {

		public AmsSpecialEvaluationsViewModel(AmsSearchCriteriaDescriptionProxy model,
											  IInspectionPlanService inspectionPlanService,
											  IQualityDatabaseFactory qualityDatabaseFactory,
											  IPageSelectionService pageSelectionService,
											  ICategorySelectionService categorySelectionService,
											  IMeasurementService measurementService,
											  IMeasurementAccessService measurementAccessService,
											  IAuditGradesService auditGradesService,
											  QdbSelectionControlSettings settings) : base(model, qualityDatabaseFactory, inspectionPlanService, pageSelectionService, categorySelectionService, measurementService, measurementAccessService, auditGradesService, settings) {
		}

		public override bool CanOverrideSettings {
			get {
				return true;
			}
		}

		public AmsConfigMode GroupingAmsConfigMode {
			get {
				return Model.GroupingConfigMode;
			}
			set {
				// Setting the current value again returns early, so no reload or change events
				// fire.
				if (value.Equals(Model.GroupingConfigMode)) {
					return;
				}
				
				Model.GroupingConfigMode = value;
				LoadGroupingSettings(Model);
				// An empty property name tells listeners that all properties changed, which also
				// refreshes IsInheritingGrouping.
				RaisePropertyChanged(string.Empty);
				Model.RaiseChanged(this);
			}
		}

		/// <summary>
		/// For both grouping and deviations, any mode other than Overwrite counts as inheriting.
		/// </summary>
		public override bool IsInheritingGrouping {
			get {
				return Model.GroupingConfigMode != AmsConfigMode.Overwrite;
			}
		}

		public override bool IsInheritingShowDeviations {
			get {
				return Model.ShowDeviationsConfigMode != AmsConfigMode.Overwrite;
			}
		}

		public AmsConfigMode ShowDeviationsAmsConfigMode {
			get {
				return Model.ShowDeviationsConfigMode;
			}
			set {
				if (value.Equals(Model.ShowDeviationsConfigMode)) {
					return;
				}
				
				Model.ShowDeviationsConfigMode = value;
				// Unlike the grouping setter, no settings are reloaded here.
				RaisePropertyChanged(string.Empty);
				Model.RaiseChanged(this);
			}
		}
	}
}
