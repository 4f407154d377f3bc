/*
 * A serializable plot data filter that reports its filter type and a name.
 */
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter {
	public interface IPlotDataFilter : ISerializable {
		PlotDataFilterType FilterType { get; }

		string GetName();
	}
}
