/*
 * Stands in for the measurement, inspection plan, settings and data binding services the gage
 * study calculators need, all on one object. Add turns each value into its own measurement of one
 * generated part, wrapped in a View, and GetMeasurements returns this object itself as the view
 * collection. GetEntity resolves only the path of that part. Members the calculators do not use
 * throw NotSupportedException, so an unexpected call fails the test instead of returning made-up
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using AttributeValue = Zenlelio.WELVIREL.PiWeb.InspectionPlan.AttributeValue;
using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;
using MeasurementValue = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService.MeasurementValue;

namespace Report.Tests.Core
{
	/// <summary>
	/// The measured values a gage study test gives, handed to the study calculators through the
	/// services they ask for: one measurement view a measurement, each with its part and appraiser
	/// attribute (the default keys of the study configuration), default settings.
	/// </summary>
	internal sealed class StudyValues : IMeasurementService, IMeasurementViewCollection, IInspectionPlanLookupService, ISettingsService, IDataBindingSource
	{
		/// <summary>
		/// The keys must match the part and appraiser attribute keys of the configuration a test
		/// uses. Under any other key, every measurement would appear to lack a part.
		/// </summary>
		private const ushort PartKey = 14;
		private const ushort AppraiserKey = 8;

		/// <summary>
		/// Holds one view per measurement, in the order Add created them. The indexer, Count and
		/// MeasurementCount all read this list.
		/// </summary>
		private readonly List<IMeasurementView> _Views = new List<IMeasurementView>();

		public StudyValues(IInspectionPlanEntity characteristic)
		{
			Characteristic = characteristic;
			// The part entity takes its path from the characteristic's parent. Every measurement
			// is created under its Uuid, and ParentPartUuids and GetEntity return it.
			Part = new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.MinValue, null, characteristic.Path.ParentPath, InspectionPlanEntity.Part);
		}

		public IInspectionPlanEntity Characteristic { get; }

		public IInspectionPlanEntity Part { get; }

		/// <summary>
		/// One measurement a value, of the part and by the appraiser named (null leaves the attribute out).
		/// </summary>
		public StudyValues Add(string part, string appraiser, params double[] values)
		{
			foreach (var value in values)
			{
				var uuid = Guid.NewGuid();
				// Only null attributes are dropped. An empty string is kept as a part identifier
				// that exists but is empty.
				var attributes = new[] { new AttributeValue(PartKey, part), new AttributeValue(AppraiserKey, appraiser) }.Where(a => a.Value != null);
				// The measurement and its single value share the one new Guid, so each value is a
				// separate measurement.
				var measurement = new Measurement(uuid, Part.Uuid, new[] { new MeasurementValue(uuid, Characteristic, value) }, attributes);
				_Views.Add(new View(new GroupedMeasurement(measurement, new[] { Characteristic }, false)));
			}

			// Returning the same instance lets calls be chained. Each call appends to this object
			// instead of making a copy.
			return this;
		}

		// what the calculators use
		public IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource) => this;
		/// <summary>
		/// The selector is ignored: any added value counts as data, and an empty object reports
		/// none.
		/// </summary>
		public bool ContainsData(SearchCriteriaSelector selector) => _Views.Count > 0;
		public IEnumerator<IMeasurementView> GetEnumerator() => _Views.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		/// <summary>
		/// Any other path resolves to null, since there is only one part.
		/// </summary>
		public IInspectionPlanEntity GetEntity(PathInformation path) => path == Part.Path ? Part : null;
		public Configuration Configuration => null;
		public StatisticsConfiguration StatisticsConfiguration => null;
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration => null;
		public IMeasurementView this[int index] => _Views[index];
		public int Count => _Views.Count;
		/// <summary>
		/// Flattens the views, one measurement each, in insertion order.
		/// </summary>
		public IEnumerable<GroupedMeasurement> Measurements => _Views.SelectMany(v => v.Measurements);

		// what they don't
		public event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged { add { } remove { } }
		public SearchCriteriaSelector[] SearchCriteriaSelectors => throw new NotSupportedException();
		public Measurement[] AllMeasurements => throw new NotSupportedException();
		public Measurement this[Guid measurementUuid] => throw new NotSupportedException();
		public IMeasurementViewCollection GetAllMeasurements(SearchCriteriaSelector selector) => throw new NotSupportedException();
		public IMeasurementView GetCurrentMeasurement(IDataBindingSource dataBindingSource) => throw new NotSupportedException();
		public IMeasurementViewCollection GetMeasurementsByIndex(IDataBindingSource element, int? measurementIndex) => throw new NotSupportedException();
		public IMeasurementViewCollection GetFilteredMeasurements(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> measurementFilters, MeasurementComparer comparer) => throw new NotSupportedException();
		/// <summary>
		/// The single generated part is the only parent part.
		/// </summary>
		public Guid[] ParentPartUuids => new[] { Part.Uuid };
		public MeasurementValueContainer[] ReferenceMeasurements => throw new NotSupportedException();
		public int MeasurementCount => _Views.Count;
		public bool HasAggregatedMeasurements => false;
		public GroupingType GroupingType => throw new NotSupportedException();
		public CatalogCollection Catalogs => throw new NotSupportedException();
		public InspectionPlanEntityComparer Comparer => throw new NotSupportedException();
		public InspectionPlanEntityComparer DefaultInspectionPlanComparer => throw new NotSupportedException();
		public IInspectionPlanEntity GetEntity(Guid uuid) => throw new NotSupportedException();
		public IInspectionPlanEntity GetEntity(Guid uuid, DateTime time) => throw new NotSupportedException();
		public IInspectionPlanEntity GetEntity(PathInformation path, DateTime time) => throw new NotSupportedException();
		public IInspectionPlanEntity[] GetChildren(PathInformation path, bool sorted) => throw new NotSupportedException();
		public InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath) => throw new NotSupportedException();
		public PiWebSettings PiWebSettings => throw new NotSupportedException();
		/// <summary>
		/// Not in design mode, so the data binding is never bypassed for design mode.
		/// </summary>
		public bool DesignMode => false;
		public bool IgnoreDataBindingInDesignMode => false;
		public DataBinding DataBinding => throw new NotSupportedException();
		public IDataBindingSource Parent => null;
		public PageID? PageID => null;
		public SearchCriteriaSelector SearchCriteriaSelector => null;
		public DataSourceType DataSource => throw new NotSupportedException();
		public MeasurementDataType RequestedMeasurementDataOnUpdate => throw new NotSupportedException();
		public MeasurementDataType RequestedMeasurementDataOnPrepare => throw new NotSupportedException();

		/// <summary>
		/// A view of one measurement.
		/// </summary>
		private sealed class View : IMeasurementView
		{
			private readonly GroupedMeasurement _Measurement;

			public View(GroupedMeasurement measurement)
			{
				_Measurement = measurement;
			}

			/// <summary>
			/// A null value for the characteristic yields an empty sequence instead of a sequence
			/// holding null.
			/// </summary>
			public IEnumerable<MeasurementValue> this[Guid characteristic] => new[] { _Measurement[characteristic] }.Where(v => v != null);
			public IEnumerable<GroupedMeasurement> Measurements => new[] { _Measurement };
			/// <summary>
			/// The part Guid is ignored because each view holds one measurement of the single part.
			/// </summary>
			public object GetMeasurementAttribute(ushort key, Guid part) => _Measurement.GetValue(key);
			public IEnumerator<GroupedMeasurement> GetEnumerator() => Measurements.GetEnumerator();
			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

			public IMeasurementStore MeasurementStore => throw new NotSupportedException();
			public Category GroupByCategory => throw new NotSupportedException();
			public object GroupByValue => throw new NotSupportedException();
			public GroupingType GroupingType => throw new NotSupportedException();
			/// <summary>
			/// A null name key means measurements have no name attribute.
			/// </summary>
			public ushort? MeasurementNameKey => null;
			public string Name => throw new NotSupportedException();
			public bool ContainsMeasurement(Guid measUuid) => throw new NotSupportedException();
			public GroupedMeasurement GetMeasurement(Guid measUuid, Guid charUuid) => throw new NotSupportedException();
			public object GetValueAttribute(ushort key, Guid characteristic) => throw new NotSupportedException();
			public void SetValue(ushort key, IInspectionPlanEntity characteristic, object value) => throw new NotSupportedException();
			public void SetValue(ushort key, Guid part, object value) => throw new NotSupportedException();
		}
	}
}
