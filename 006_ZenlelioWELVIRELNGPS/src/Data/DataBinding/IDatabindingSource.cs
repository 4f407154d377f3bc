/*
 * What a data-bound element offers its data provider: design mode flags, its binding, a parent
 * source that can chain up, the page, search criteria, and the data source. It also states which
 * measurement data it wants during prepare and during update, where MeasurementValues includes the
 * measurements too.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding {
	public interface IDataBindingSource {
		bool DesignMode { get; }
		bool IgnoreDataBindingInDesignMode { get; }
		DataBinding DataBinding { get; }
		IDataBindingSource Parent { get; }
		PageID? PageID { get; }
		SearchCriteriaSelector SearchCriteriaSelector { get; }
		DataSourceType DataSource { get; }
		MeasurementDataType RequestedMeasurementDataOnUpdate { get; }
		MeasurementDataType RequestedMeasurementDataOnPrepare { get; }
	}
}
