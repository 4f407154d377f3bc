using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Consumer options for <see cref="DefectItem"/>: defect plots are form plot files attached to the
	/// measured values of characteristics.
	/// </summary>
	public class DefectConsumerOptions : RawDataAssetConsumerOptions<DefectItem>
	{
		private static readonly IRawDataCondition DefectPlotCondition = new RawDataNameCondition(RegExTools.WildcardToRegex("*.pltx", true));

		public DefectConsumerOptions()
		{
			RawDataCondition = DefectPlotCondition;
			Source = RawDataSourceType.Value;
		}
	}
}
