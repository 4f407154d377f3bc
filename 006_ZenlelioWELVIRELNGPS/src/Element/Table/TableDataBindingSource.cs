using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// A data binding source that stands for a table element's binding without being an element:
	/// the page generator takes it to find the measurements of the generated pages. It has no
	/// parent and is never in design mode; preparing and updating request the same data.
	/// </summary>
	public class TableDataBindingSource : IDataBindingSource
	{
		public TableDataBindingSource(DataBinding dataBinding, SearchCriteriaSelector searchCriteriaSelector, MeasurementDataType requestedMeasurementData, DataSourceType dataSource)
		{
			DataBinding = dataBinding;
			SearchCriteriaSelector = searchCriteriaSelector;
			RequestedMeasurementDataOnUpdate = requestedMeasurementData;
			DataSource = dataSource;
		}

		public bool DesignMode => false;

		public bool IgnoreDataBindingInDesignMode => false;

		public DataBinding DataBinding { get; }

		public IDataBindingSource Parent => null;

		public PageID? PageID => SearchCriteriaSelector?.PageID;

		public SearchCriteriaSelector SearchCriteriaSelector { get; }

		public DataSourceType DataSource { get; }

		public MeasurementDataType RequestedMeasurementDataOnUpdate { get; }

		public MeasurementDataType RequestedMeasurementDataOnPrepare => RequestedMeasurementDataOnUpdate;
	}
}
