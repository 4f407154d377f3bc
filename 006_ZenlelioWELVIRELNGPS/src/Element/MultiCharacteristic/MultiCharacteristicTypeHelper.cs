/*
 * Reports that a data name is wanted for every multi-characteristic type except the two
 * all-characteristics variants.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic
{
	public static class MultiCharacteristicTypeHelper
	{
		public static bool WantsDataName(this MultiCharacteristicType multiType)
		{
			return multiType != MultiCharacteristicType.AllCharacteristicsOnPage && multiType != MultiCharacteristicType.AllCharacteristicsWithCommonMeasurementSelection;
		}
	}
}
