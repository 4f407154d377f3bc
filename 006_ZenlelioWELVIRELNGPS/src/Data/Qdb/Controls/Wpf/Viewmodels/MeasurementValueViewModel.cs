/*
 * Wraps one measured value, found where a measurement meets a characteristic. When no value
 * exists, the constructor puts in an empty DataValue and sets IsMeasured to false. A status flag
 * is computed from the measured value and the characteristic's tolerances, and it is recomputed
 * whenever attribute key 1 changes. For code-type characteristics, key 1 is edited as a catalog
 * entry, and the catalog is found from a Guid string in characteristic attribute 12005. The text
 * and regex filters check the characteristic's path and name before they defer to the base search.
 */
using System;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using System.Linq;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// A view model for a single data value
	/// </summary>
	public class MeasurementValueViewModel : AttributeValueProviderViewModelBase<DataValue>
	{
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly ISettingsService _SettingsService;
		private RawDataInformation _RawData;
		private PageStatusFlag _Status;

		/// <inheritdoc />
		public MeasurementValueViewModel(DataValue model, DataMeasurementViewModel measurement, DataCharacteristicViewModel characteristic, AbstractInspectionPlanModel inspectionPlan, IInspectionPlanLookupService inspectionPlanLookupService, ISettingsService settingsService, bool isReadOnly = false)
			: base(model ?? new DataValue(), inspectionPlan)
		{
			Measurement = measurement ?? throw new ArgumentNullException(nameof(measurement));
			Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			IsReadOnly = isReadOnly;
			// Tested against the model as passed in, before the base constructor puts in the empty
			// DataValue.
			IsMeasured = model != null;
			// Status is computed once here, and after that only a change to attribute key 1
			// recomputes it.
			Status = GetStatusFlag();

			Refresh();
		}

		/// <summary>
		/// Does this measurement have a measurement value
		/// </summary>
		public bool IsMeasured { get; }

		/// <inheritdoc />
		public string Uuid => Measurement.Uuid + "|" + Characteristic.Uuid;

		/// <summary>
		/// The measurement that is associated with this value
		/// </summary>
		public DataMeasurementViewModel Measurement { get; }

		/// <summary>
		/// The characteristic that is associated with this value
		/// </summary>
		public DataCharacteristicViewModel Characteristic { get; }

		/// <inheritdoc />
		public override Entity Type => Entity.MeasurementValue;

		/// <summary>
		/// For example, a characteristic "Bore" and a measurement "M1" give "Bore, M1".
		/// </summary>
		public override string Name => Characteristic.Name + ", " + Measurement.Name;

		/// <inheritdoc />
		public override bool IsReadOnly { get; }

		/// <summary>
		/// Does the value have raw data
		/// </summary>
		public bool HasRawData => RawData != null;

		/// <summary>
		/// The raw data information
		/// </summary>
		public RawDataInformation RawData
		{
			get
			{
				return _RawData;
			}
			set
			{
				// HasRawData is raised only when Set reports that the value actually changed.
				if (Set(ref _RawData, value, "RawData"))
				{
					RaisePropertyChanged(nameof(HasRawData));
				}
			}
		}

		/// <summary>
		/// The color of the status
		/// </summary>
		public PageStatusFlag Status
		{
			get
			{
				return _Status;
			}
			private set
			{
				Set(ref _Status, value, "Status");
			}
		}

		/// <inheritdoc />
		protected override Attribute GetAttributeValue(ushort key)
		{
			return Model.GetAttribute(key);
		}

		protected override AttributeValueViewModel CreateAttributeValue(ushort key)
		{
			// Special handling for decision
			if (key == 1 && Characteristic.Model.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Code)
			{
				// If no catalog can be resolved, key 1 falls back to the ordinary attribute view
				// model.
				var catalog = GetCatalog();
				if (catalog == null)
				{
					return base.CreateAttributeValue(key);
				}
				var attribute = Model.GetAttribute(key);
				var value = GetEntry(catalog, attribute);
				var avm = new CatalogAttributeValueViewModel(key, value, catalog, _InspectionPlanLookupService.Configuration);
				// Subscribing sends edits through OnAttributeValueChanged, which writes them into
				// the model and refreshes Status.
				avm.Subscribe(OnAttributeValueChanged);
				avm.IsReadOnly = IsReadOnly;
				InitializeAttributeValue(avm);
				return avm;
			}
			else
			{
				return base.CreateAttributeValue(key);
			}
		}

		private CatalogEntry GetEntry(Catalog catalog, Attribute att)
		{
			if (att == null || catalog == null)
			{
				return null;
			}
			// The attribute must convert to a short catalog index; any other result gives a null
			// entry, so no entry is selected.
			var id = AttributeValueViewModel.ConvertValue(att, typeof(short), att.Key, Configuration, Catalogs);
			if (!(id is short))
			{
				return null;
			}
			return catalog[(short)id];
		}

		private Catalog GetCatalog()
		{
			// The catalog is looked up only when key 12005 is configured as a characteristic
			// attribute.
			if (!DataService.Rest.ConfigurationExtensions.IsCharacteristicKey(_InspectionPlanLookupService.Configuration, 12005))
			{
				return null;
			}
			var value = Characteristic.Model[12005];
			// Null, non-string, or blank values give no catalog, and so does text that is not a
			// Guid, such as "abc".
			if (!(value is string value2) || string.IsNullOrWhiteSpace(value2))
			{
				return null;
			}
			if (!Guid.TryParse(value2, out var guid))
			{
				return null;
			}
			return _InspectionPlanLookupService.Catalogs[guid];
		}

		/// <summary>
		/// Gets the status flags for a measured value
		/// </summary>
		public PageStatusFlag GetStatusFlag()
		{
			// Any exception thrown while computing the status is swallowed, and the result is
			// PageStatusFlag.None.
			try
			{
				var measuredValue = Model.MeasuredValue;
				// Unmeasured values, including the empty DataValue put in by the constructor, have
				// no status.
				if (!measuredValue.HasValue)
				{
					return PageStatusFlag.None;
				}

				var characteristic = Characteristic.Model;
				return PageStatusHelper.GetStatusColor(characteristic, _InspectionPlanLookupService.Catalogs, _SettingsService.ToleranceLimitsConfiguration, measuredValue);
			}
			catch
			{
				// ignore
			}

			return PageStatusFlag.None;
		}

		/// <inheritdoc />
		protected override void OnAttributeValueChanged(AttributeValueViewModel attribute)
		{
			if (attribute == null)
				return;

			var oldAttribute = Model.GetAttributeValue(attribute.Key);
			object newAttribute = attribute.Value;
			// The model is written only when the new value differs from the stored one, and it
			// stores the converted string newId.
			if (AttributeValueViewModel.Equals(oldAttribute, newAttribute, attribute.DataType, out string newId) == false)
				Model.SetAttribute(attribute.Key, newId);

			base.OnAttributeValueChanged(attribute);
			// Only key 1 affects the measured value, so other attribute edits leave Status alone.
			if (attribute.Key == 1)
			{
				Status = GetStatusFlag();
			}
		}

		/// <inheritdoc />
		public override bool Contains(string value, System.Globalization.CultureInfo culture, bool checkName = true)
		{
			// An empty filter matches every value.
			if (string.IsNullOrEmpty(value))
				return true;

			// The path match is ordinal and ignores case, and the base call passes false so the
			// name is not checked again.
			if (checkName && (culture.CompareInfo.IndexOf(Characteristic.Path.ToString(), value, System.Globalization.CompareOptions.OrdinalIgnoreCase) >= 0))
				return true;

			return base.Contains(value, culture, false);
		}

		/// <inheritdoc />
		public override bool Matches(Regex regex, bool checkName)
		{
			if (regex == null)
				return true;

			// Path and name are lowercased before matching, so uppercase letters in a
			// case-sensitive pattern never match.
			if (checkName && regex.IsMatch(Characteristic.Path.ToString().ToLowerInvariant()))
				return true;

			if (checkName && regex.IsMatch(Characteristic.Name.ToLowerInvariant()))
				return true;

			return base.Matches(regex, false);
		}
	}
}
