/*
 * Query options for raw data built from a condition, a result limit and a source kind. The regex
 * constructor folds name and MIME-type patterns into one AND condition, where a null pattern
 * yields a match-all part.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	public class RawDataOptions : RawDataAssetConsumerOptions<RawDataItem>
	{
		public const RawDataSourceType AllSourceTypeOptions =
			RawDataSourceType.Part |
			RawDataSourceType.Characteristic |
			RawDataSourceType.Measurement |
			RawDataSourceType.Value;

		public RawDataOptions(Regex name, Regex mimetype, int? limit, RawDataSourceType source, DataSourceType? measurementSource) : 
			this(new RawDataAndCondition(new RawDataNameCondition(name), new RawDataMimeTypeCondition(mimetype?.ToString())), limit, source, measurementSource)
		{
		}

		public RawDataOptions(IRawDataCondition condition, int? limit, RawDataSourceType source, DataSourceType? measurementSource = null)
		{
			// A null condition becomes an empty AND condition. The sort is ascending only for a
			// plain Part or Characteristic source and descending otherwise, including combined
			// flags such as AllSourceTypeOptions. The measurement source keeps its base default
			// unless one is given.
			RawDataCondition = condition ?? new RawDataAndCondition();
			Limit = limit;
			Source = source;
			SortDirection = (source == RawDataSourceType.Characteristic || source == RawDataSourceType.Part) ? ListSortDirection.Ascending : ListSortDirection.Descending;
			if (measurementSource != null)
			{
				MeasurementDataSourceType = measurementSource.Value;
			}
		}
	}
}
