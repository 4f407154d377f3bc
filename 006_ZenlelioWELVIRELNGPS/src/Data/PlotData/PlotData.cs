using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
	/// <summary>
	/// The data of one plotting element: its search criteria, its characteristics and the bundles
	/// of measurement data items. The bundles are made by the given factory on first use, so plot
	/// data that is never drawn fetches no measurements.
	/// </summary>
	public class PlotData
	{
		#region members

		private readonly Func<IEnumerable<DataBundle>> _DataBundleFactory;
		private readonly object _Lock = new object();
		private IReadOnlyList<DataBundle> _DataBundles;

		#endregion

		#region constructors

		public PlotData(SearchCriteriaDescription searchCriteria, DataGroupingType groupingType, MultiCharacteristicConfiguration characteristics)
			: this(searchCriteria, groupingType, characteristics, null)
		{
		}

		public PlotData(SearchCriteriaDescription searchCriteria, DataGroupingType groupingType, MultiCharacteristicConfiguration characteristics, Func<IEnumerable<DataBundle>> dataBundleFactory)
		{
			SearchCriteria = searchCriteria;
			GroupingType = groupingType;
			Characteristics = characteristics;
			_DataBundleFactory = dataBundleFactory;
		}

		#endregion

		#region properties

		public SearchCriteriaDescription SearchCriteria { get; }

		public DataGroupingType GroupingType { get; }

		public MultiCharacteristicConfiguration Characteristics { get; }

		/// <summary>The data source the plot data was made for; null for the element's own.</summary>
		public DataSourceType? DataSourceType { get; set; }

		/// <summary>Gives the key under which a measurement is matched across characteristics.</summary>
		public MeasurementKeySelector MeasurementKeySelectorDelegate { get; set; }

		public bool DataIsGrouped { get; set; }

		public bool DataIsSeparated { get; set; }

		public AggregationMeasurementsSettings AggregationMeasurementsSettings { get; set; }

		/// <summary>Describes what the bundles are grouped by, e.g. the group-by attribute.</summary>
		public string GroupByInfoText { get; set; }

		public ushort? GroupByKey { get; set; }

		public bool GroupByHyperlinkSupport { get; set; }

		/// <summary>
		/// The text that tells what one bundle stands for: the group-by text where there is one,
		/// else the localized name of the grouping type.
		/// </summary>
		public string BundleTypeDescription => !string.IsNullOrEmpty(GroupByInfoText)
			? GroupByInfoText
			: new LocalizableEnumConverter(typeof(DataGroupingType)).ConvertToString(GroupingType);

		/// <summary>
		/// The bundles, numbered in the order the factory gives them and marked with the grouping
		/// of this plot data. Empty when no factory was given.
		/// </summary>
		public IReadOnlyList<DataBundle> DataBundles
		{
			get
			{
				lock (_Lock)
				{
					if (_DataBundles == null)
					{
						var bundles = _DataBundleFactory?.Invoke()?.Where(b => b != null).ToList() ?? new List<DataBundle>();
						for (int i = 0; i < bundles.Count; i++)
						{
							bundles[i].Index = i;
							bundles[i].GroupingType = GroupingType;
							bundles[i].DataIsGrouped = DataIsGrouped;
						}

						_DataBundles = bundles;
					}

					return _DataBundles;
				}
			}
		}

		/// <summary>The bundle with the given key, or null.</summary>
		public DataBundle this[object bundleKey] => bundleKey == null ? null : DataBundles.FirstOrDefault(b => Equals(b.Key, bundleKey));

		#endregion
	}
}
