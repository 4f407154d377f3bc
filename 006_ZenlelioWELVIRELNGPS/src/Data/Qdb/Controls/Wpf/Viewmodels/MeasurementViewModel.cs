using System;
using System.Linq;
using System.Reactive.Subjects;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// A view model for a single measurement
	/// </summary>
	public class MeasurementViewModel : AttributeValueProviderViewModelBase<SimpleMeasurement>
	{
		private bool _HasRawData;
		/// <summary>
		/// int.MaxValue marks a count that has not been computed yet; each getter fills it from
		/// Model.Status on first read.
		/// </summary>
		private int _InTolerance = int.MaxValue;
		private int _OutOfTolerance = int.MaxValue;
		private int _OutOfWarning = int.MaxValue;

		/// <inheritdoc />
		public MeasurementViewModel(SimpleMeasurement model, AbstractInspectionPlanModel inspectionPlan)
			: base(model, inspectionPlan)
		{
			if (inspectionPlan == null)
				throw new ArgumentNullException(nameof(inspectionPlan));

			// Part stays null when the inspection plan has no entry for the measurement's part.
			var part = inspectionPlan[model.PartUuid];
			if (part != null)
			{
				Part = new PartViewModel(part, inspectionPlan, isReadOnly: true);
			}
			Refresh();
		}

		/// <inheritdoc />
		public override bool IsReadOnly { get; }

		/// <summary>
		/// Entity type of this instance
		/// </summary>
		public override Entity Type => Entity.Measurement;

	
		/// <summary>
		/// Gets the last modified date
		/// </summary>
		/// <value>The last modified date.</value>
		public DateTime LastModified
		{
			get { return Model.LastModified; }
		}

		/// <summary>
		/// Gets the creation date
		/// </summary>
		/// <value>The creation date.</value>
		public DateTime Created
		{
			get { return Model.Created; }
		}

		/// <summary>
		/// Gets the time used for this measurement (or creation date as fallback)
		/// </summary>
		/// <value>The time or creations date.</value>
		public DateTime TimeOrCreationDate
		{
			get { return Model.TimeOrCreationDate; }
		}

		/// <summary>
		/// Gets the part.
		/// </summary>
		/// <value>The part.</value>
		public PartViewModel Part { get; }

		/// <summary>
		/// Gets the time that were set for this measurement.
		/// </summary>
		/// <value>The time.</value>
		public DateTime? Time
		{
			get { return Model.Time; }
		}

		public override string Name => ResourceHelper.Get<QdbResources>("Measurement") + " - " + Model.TimeOrCreationDate.ToLocalTime().ToString("F", System.Globalization.CultureInfo.CurrentUICulture);

		/// <summary>
		/// You can use this property to check to see if this measurement has visual data
		/// </summary>
		public bool HasRawData
		{
			get { return _HasRawData; }
			set { Set(ref _HasRawData, value, "HasRawData"); }
		}

		/// <summary>
		/// Gets the in tolerance percentage
		/// </summary>
		public double PercentageInTolerance => InTolerance / (double)MeasuredValues;

		/// <summary>
		/// Gets the count of measured values that is inside the specified tolerances.
		/// </summary>
		/// <value>The count of measured values that is inside the specified tolerances.</value>
		public int InTolerance
		{
			get
			{
				if (_InTolerance == int.MaxValue)
				{
					_InTolerance = GetStatusCount(MeasuredValueStatus.InTolerance.ToString());
				}
				return _InTolerance;
			}
		}

		/// <summary>
		/// Gets the out of warning percentage
		/// </summary>
		public double PercentageOutOfWarning => OutOfWarning / (double)MeasuredValues;

		/// <summary>
		/// Gets the count of measured values that is outside of the specified warning and out of specified tolerance.
		/// </summary>
		/// <value>The count of measured values that is outside of the specified warning and out of specified tolerance.</value>
		public int OutOfWarning
		{
			get
			{
				if (_OutOfWarning == int.MaxValue)
				{
					_OutOfWarning = GetStatusCount(MeasuredValueStatus.OutOfWarning.ToString());
				}
				return _OutOfWarning;
			}
		}

		/// <summary>
		/// Gets the out of tolerance percentage
		/// </summary>
		public double PercentageOutOfTolerance => OutOfTolerance / (double)MeasuredValues;

		/// <summary>
		/// Gets the count of measured values that is outside of the specified tolerance.
		/// </summary>
		/// <value>The count of measured values that is outside of the specified tolerance.</value>
		public int OutOfTolerance
		{
			get
			{
				if (_OutOfTolerance == int.MaxValue)
				{
					_OutOfTolerance = GetStatusCount(MeasuredValueStatus.OutOfTolerance.ToString());
				}
				return _OutOfTolerance;
			}
		}

		/// <summary>
		/// Gets the count of measured values.
		/// </summary>
		/// <value>The count of measured values.</value>
		public int MeasuredValues => OutOfTolerance + OutOfWarning + InTolerance;

		/// <summary>
		/// Do we have any statistics on this measurement?
		/// </summary>
		public bool HasStatistics => OutOfTolerance != 0 || OutOfWarning != 0 || InTolerance != 0;

		/// <inheritdoc />
		public Guid Uuid => Model.Uuid;

		/// <summary>
		/// Takes the statistics.
		/// </summary>
		/// <param name="other">The other.</param>
		public void TakeStatistics(MeasurementViewModel other)
		{
			// Copying the cached counts skips recomputation from this model's own status list.
			_OutOfTolerance = other.OutOfTolerance;
			_OutOfWarning = other.OutOfWarning;
			_InTolerance = other.InTolerance;
			RaisePropertyChanged("OutOfTolerance");
			RaisePropertyChanged("OutOfWarning");
			RaisePropertyChanged("InTolerance");
			// The percentage and total properties are not raised here, so bindings to them are not
			// notified.
			RaisePropertyChanged("HasStatistics");
		}

		/// <inheritdoc />
		protected override Attribute GetAttributeValue(ushort key)
		{
			return Model.GetAttribute(key);
		}

		/// <inheritdoc />
		protected override void OnAttributeValueChanged(AttributeValueViewModel attribute)
		{
			if (attribute == null)
				return;
			var oldAttribute = Model.GetAttributeValue(attribute.Key);
			object newAttribute = attribute.Value;
			if (AttributeValueViewModel.Equals(oldAttribute, newAttribute, attribute.DataType, out string newId) == false)
				Model.SetAttribute(attribute.Key, newId);

			base.OnAttributeValueChanged(attribute);
		}

		private int GetStatusCount(string statusString)
		{
			int count = 0;
			if (Model.Status != null)
			{
				foreach (var status in Model.Status)
				{
					if (string.Equals(status.Id, statusString, StringComparison.OrdinalIgnoreCase))
					{
						// If the same status id appears more than once, the last entry's count
						// wins rather than a sum.
						count = status.Count;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Sets the status.
		/// </summary>
		/// <param name="status">The status.</param>
		public void SetStatus(CatalogEntry status)
		{
			// Attribute key 96 carries the measurement status; when the view model has no such
			// attribute the call does nothing.
			var statusVm = this[96];
			if (statusVm == null)
				return;
			statusVm.Value = status;
		}

		/// <inheritdoc />
		public override bool Contains(string value, System.Globalization.CultureInfo culture, bool checkName = true)
		{
			// Part is null when the part was not found in the inspection plan, and its name is then
			// not checked.
			if (checkName && Part != null && (culture.CompareInfo.IndexOf(Part.Name, value, System.Globalization.CompareOptions.OrdinalIgnoreCase) >= 0))
				return true;

			return base.Contains(value, culture, checkName);
		}
	}
}
