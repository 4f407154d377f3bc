using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
	/// <summary>
	/// Sorts characteristics by a value computed per entity in CalcValue; BeginSortOperation
	/// precomputes the values so a sort does not recompute them on every comparison.
	/// </summary>
	public abstract class MultiCharacteristicComparer : IComparerBase, IComparer<IInspectionPlanEntity>, ISerializable
	{
		private readonly Dictionary<IInspectionPlanEntity, object> _CompareCache = new Dictionary<IInspectionPlanEntity, object>();

		/// <summary>
		/// Creates a new instance of <see cref="MultiCharacteristicComparer"/>
		/// </summary>
		protected MultiCharacteristicComparer()
		{
			// The default direction is descending, so the highest values come first unless
			// SortOrder is changed or loaded from settings.
			this.SortOrder = ListSortDirection.Descending;
			this.HierarchicalComparingMode = HierarchicalCompareMode.NoHierarchicalCompareMode;
		}

		/// <summary>
		/// Gets or sets the <see cref="System.ComponentModel.ListSortDirection"/> of this comparer
		/// </summary>
		public ListSortDirection SortOrder { get; set; }

		/// <summary>
		/// Gets or sets the DataSource  of this comparer, e.g. the last measurement
		/// </summary>
		public DataSourceType DataSource { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="IMeasurementViewCollection"/> that is used to support calculations.
		/// </summary>
		protected IMeasurementViewCollection MeasurementViewCollection { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="IInspectionPlanLookupService"/> that is used to support calculations.
		/// </summary>
		protected IInspectionPlanLookupService InspectionPlanLookupService { get; private set; }

		/// <summary>
		/// Gets or sets a <see cref="ISettingsService"/> that is used to support calculations.
		/// </summary>
		protected ISettingsService SettingsService { get; private set; }

		/// <inheritdoc />
		public virtual string GetName(IInspectionPlanLookupService inspectionPlanLookupService) => "";

		/// <inheritdoc />
		public void Initialize(IMeasurementViewCollection measurementViewCollection, IInspectionPlanLookupService inspectionPlanLookupService, ISettingsService settingsService)
		{
			this.MeasurementViewCollection = measurementViewCollection;
			this.InspectionPlanLookupService = inspectionPlanLookupService;
			this.SettingsService = settingsService;
		}

		/// <summary>
		/// Gets all measurements based on selected <see cref="DataSource"/>
		/// </summary>
		protected IEnumerable<IMeasurementView> GetMeasurements()
		{
			// With no collection or an empty one there are no measurements, which also keeps
			// Last() from throwing.
			if (this.MeasurementViewCollection == null || this.MeasurementViewCollection.Count <= 0)
				return new IMeasurementView[] { };

			IEnumerable<IMeasurementView> measurementViews = null;

			switch (this.DataSource)
			{
				case DataSourceType.AllFetchedMeasurements:
					measurementViews = this.MeasurementViewCollection;
					break;
				case DataSourceType.LastMeasurement:
					measurementViews = new[] { this.MeasurementViewCollection.Last() };
					break;
			}

			// A DataSource value that is not handled leaves the result null, so an empty list is
			// returned instead.
			return measurementViews ?? new List<IMeasurementView>();
		}

		/// <summary>
		/// Calculates the dynamic value for the passed <paramref name="entity"/>
		/// </summary>
		/// <param name="entity">Characteristic to calculate the comparison value for</param>
		protected virtual object CalcValue(IInspectionPlanEntity entity) => null;


		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var isEqual = obj is MultiCharacteristicComparer;
			if (isEqual)
			{
				isEqual &= ((MultiCharacteristicComparer) obj).SortOrder == this.SortOrder;
				isEqual &= ((MultiCharacteristicComparer) obj).DataSource == this.DataSource;
			}

			return isEqual;
		}

		/// <inheritdoc />
		public override int GetHashCode() => this.SortOrder.GetHashCode() ^ this.DataSource.GetHashCode();

		/// <inheritdoc/>
		public HierarchicalCompareMode HierarchicalComparingMode { get; set; }

		/// <inheritdoc/>
		public void BeginSortOperation(IEnumerable<IInspectionPlanEntity> itemsToSort)
		{
			// Assigning by index means an entity passed twice keeps the last computed value
			// instead of throwing.
			this._CompareCache.Clear();
			foreach (var entity in itemsToSort)
				this._CompareCache[entity] = this.CalcValue(entity);
		}

		/// <inheritdoc />
		public void EndSortOperation()
		{
			this._CompareCache.Clear();
		}

		/// <inheritdoc />
		public int Compare(IInspectionPlanEntity x, IInspectionPlanEntity y)
		{
			// A null argument compares equal to anything, so nulls are not given a fixed place in
			// the order.
			if (x == null || y == null)
				return 0;
			
			// Entities that were not part of BeginSortOperation are computed on each call and not
			// cached.
			if (!this._CompareCache.TryGetValue(x, out var evalX))
				evalX = this.CalcValue(x);

			if (!this._CompareCache.TryGetValue(y, out var evalY))
				evalY = this.CalcValue(y);

			// Null values are placed last before the direction is applied, so they stay at the end
			// in both ascending and descending order.
			if (evalX == null && evalY != null) return 1;
			if (evalY == null && evalX != null) return -1;

			int compareResult = 0;
			switch (evalX)
			{
				case string _:
					// Strings use logical comparison, so embedded numbers sort by value: "P2"
					// comes before "P10".
					compareResult = StringLogicalComparer.Default.Compare((string)evalX, (string)evalY);
					break;
				case IComparable comparableX:
					// CompareTo receives the other value unconverted; values of different types
					// can make it throw.
					compareResult = comparableX.CompareTo(evalY);
					break;
				default:
					if (evalX != null)
						compareResult = StringLogicalComparer.Default.Compare(evalX.ToString(), evalY.ToString());

					break;
			}

			// Equal values fall back to the name in ascending order, so ties stay stable and are
			// not flipped by a descending SortOrder.
			if (compareResult == 0)
				compareResult = StringLogicalComparer.Default.Compare(x.Name, y.Name);
			else if (this.SortOrder == ListSortDirection.Descending)
				compareResult = -compareResult;

			return compareResult;
		}

		/// <inheritdoc />
		public virtual void Serialize(IWritableNode node)
		{
			node.WriteEnumElement(nameof(this.SortOrder), this.SortOrder);
			node.WriteEnumElement(nameof(this.DataSource), this.DataSource);
		}

		/// <inheritdoc />
		public virtual bool Deserialize(IReadableNode node)
		{
			// Returns true only for a node this class consumed, so derived classes can check their
			// own names after the base returns false.
			switch (node.Name)
			{
				case nameof(this.SortOrder):
					this.SortOrder = node.ReadEnumElement<ListSortDirection>();
					return true;

				case nameof(this.DataSource):
					this.DataSource = node.ReadEnumElement<DataSourceType>();
					return true;

				default:
					return false;
			}
		}
	}
}
