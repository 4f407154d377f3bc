/*
 * Loads measurements for the audit and tracks which ones the user picks. InitializeCommand starts
 * UpdateMeasurements, which adjusts the shared filter criteria, runs the MeasurementHandler on a
 * worker thread through the task runner, and wraps each result in a MeasurementViewModel for the
 * grid. The constructor builds the grid columns once from the configuration's measurement
 * attributes. Additions to or removals from SelectedMeasurements are forwarded as the plain
 * SelectedMeasurementsChanged event, which the wizard listens to. Load failures never escape; they
 * turn into an error notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditMeasurementSelectionViewModel : ViewModelBase
    {
        private readonly AbstractInspectionPlanModel _InspectionPlanModel;
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly NotificationCollection _Notifications;
        private readonly ITaskRunner _TaskRunner;
        private readonly MeasurementFilterAttributes _Criteria;
        private readonly MeasurementHandler _MeasurementHandler;
        /// <summary>
        /// Holds the user's picks; the constructor sets it to an empty collection and hooks its
        /// CollectionChanged.
        /// </summary>
        private ObservableCollection<MeasurementViewModel> _SelectedMeasurements;
        private List<DataGridColumnViewModel> _Columns;
        private bool _IsRunning;
        /// <summary>
        /// Null until the first successful load; replaced as a whole on each load rather than
        /// filled in place.
        /// </summary>
        private ObservableCollection<MeasurementViewModel> _Measurements;

        public AuditMeasurementSelectionViewModel(AbstractInspectionPlanModel inspectionPlanModel, IInspectionPlanLookupService inspectionPlanLookupService, MeasurementHandler measurementHandler, MeasurementFilterAttributes criteria, NotificationCollection notifications, ITaskRunner taskRunner)
        {
	        this._InspectionPlanModel = inspectionPlanModel ?? throw new ArgumentNullException("inspectionPlanModel");

	        this._InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException("inspectionPlanLookupService");

	        this._Notifications = notifications ?? throw new ArgumentNullException("notifications");

	        this._TaskRunner = taskRunner ?? throw new ArgumentNullException("taskRunner");

	        this._MeasurementHandler = measurementHandler ?? throw new ArgumentNullException("measurementHandler");

	        this._Criteria = criteria ?? throw new ArgumentNullException("criteria");

	        this.SelectedMeasurements = new ObservableCollection<MeasurementViewModel>();

	        this.SelectedMeasurements.CollectionChanged += this.SelectedMeasurements_CollectionChanged;

	        this.UpdateColumns();
        }

		/// <summary>
		/// Each read of this property builds a new AsyncCommand that wraps ExecuteInitialize.
		/// </summary>
		public ICommand InitializeCommand => new AsyncCommand(this.ExecuteInitialize);

		private async Task ExecuteInitialize()
		{
			await this.UpdateMeasurements();
		}

		/// <summary>
		/// Carries no details of the change; listeners read SelectedMeasurements again to get the
		/// current state.
		/// </summary>
		public event EventHandler SelectedMeasurementsChanged;

        public ObservableCollection<MeasurementViewModel> SelectedMeasurements
        {
            get { return _SelectedMeasurements; }
            set { Set(ref _SelectedMeasurements, value); }
        }

		public Configuration Configuration => this._InspectionPlanLookupService.Configuration;

		public List<DataGridColumnViewModel> Columns
        {
            get { return _Columns; }
            protected set { Set(ref _Columns, value); }
        }

        public bool IsRunning
        {
            get { return _IsRunning; }
            set { Set(ref _IsRunning, value); }
        }

        public ObservableCollection<MeasurementViewModel> Measurements
        {
            get { return _Measurements; }
            set { Set(ref _Measurements, value); }
        }

		/// <summary>
		/// Fires on every add, remove, move or reset, so a reset followed by adds raises the event
		/// several times.
		/// </summary>
		private void SelectedMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.SelectedMeasurementsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds the grid columns from the configuration's measurement attributes, taken in
		/// ascending key order, so the column order follows the keys.
		/// </summary>
		private void UpdateColumns()
		{
			List<DataGridColumnViewModel> columns = new List<DataGridColumnViewModel>();

			foreach (AbstractAttributeDefinition attributeDefinition in this._InspectionPlanLookupService.Configuration.MeasurementAttributes.OrderBy(a => a.Key))
			{
				// Only these three keys get a column; every other attribute is skipped.
				if (attributeDefinition.Key == 6 || attributeDefinition.Key == 16 || attributeDefinition.Key == WellKnownKeys.Measurement.Time)
				{
					// The time column has a fixed width of 120 pixels. The other columns use star
					// width 1, so they share the remaining space equally.
					columns.Add(new AttributeColumnViewModel(attributeDefinition, ".", true, null, null, null, null)
					{
						Width = attributeDefinition.Key == WellKnownKeys.Measurement.Time ? new DataGridLength(120, DataGridLengthUnitType.Pixel) : new DataGridLength(1, DataGridLengthUnitType.Star)
					});
				}
			}

			this.Columns = columns;
		}

		/// <summary>
		/// Fetches the measurements and replaces Measurements with the result.
		/// </summary>
		private async Task UpdateMeasurements()
		{
			try
			{
				var criteria = this._Criteria;

				// Asks the handler for only the requested attributes instead of all of them;
				// setting the Specified flag makes the False value count.
				criteria.RequestedMeasurementAttributes.AllAttributes = AllAttributeSelection.False;

				criteria.RequestedMeasurementAttributes.AllAttributesSpecified = true;

				// Sorts by measurement time, newest first, so the grid lists the latest
				// measurements at the top.
				criteria.OrderBy = new Order[] { new Order(WellKnownKeys.Measurement.Time, OrderDirection.Descending, Entity.Measurement) };

				// RunWithoutCancellation shows the localized "Fetch" text while it waits and
				// offers no way to cancel. Task.Run keeps the synchronous handler call off the
				// calling thread.
				SimpleMeasurement[] simpleMeasurements = await this._TaskRunner.RunWithoutCancellation(
					notifier =>
					{
						return Task.Run(() =>
						{
							return this._MeasurementHandler.Invoke(criteria, false);
						});
					},
					ResourceHelper.Get<AuditMeasurementSelectionViewModel>("Fetch")
				);

				// Each SimpleMeasurement is paired with the inspection plan model; assigning the
				// property raises a change for the grid.
				this.Measurements = new ObservableCollection<MeasurementViewModel>(simpleMeasurements.Select(m => new MeasurementViewModel(m, this._InspectionPlanModel)));
			}
			catch (Exception ex)
			{
				// The message is the localized "Error" text, a blank line, then the innermost
				// exception's message; Measurements keeps its previous value.
				this._Notifications.Error(ResourceHelper.Get<AuditMeasurementSelectionViewModel>("Error") + Environment.NewLine + Environment.NewLine + ex.GetBaseException().Message, true, false);
			}
			finally
			{
				this.IsRunning = false;
			}
		}
	}
}
