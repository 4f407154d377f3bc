using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic
{
  /// <summary>
  /// Defines a description of the recently added <see cref="MultiCharacteristicElement"/> types.
  /// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum MultiCharacteristicType
	{
	  /// <summary>
	  /// Only the selected characteristic is used for evaluation.
	  /// </summary>
		SelectedOnly = 1,

    /// <summary>
    /// Evaluations based on ALL characteristics from the page and all sub-characteristics.
    /// </summary>
		AllCharacteristicsAndSubCharacteristics = 2,

    /// <summary>
    /// Evaluations based on the direct sub-characteristics (first level) of the selected characteristic.
    /// Note: Sub-Characteristics are all characteristics that belong to the hierarchy below a characteristic.
    /// </summary>
		AllDirectSubCharacteristics = 3,

	  /// <summary>
	  /// Only characteristics WITHOUT children are used for evaluation, hence none of the
	  /// parent ones.
	  /// </summary>
	  AllCharacteristicsButLeavesOnly = 4,

	  /// <summary>
	  /// All Characteristics which are used on the page - parent as well as children.
	  /// </summary>
	  AllCharacteristicsOnPage = 5,

	  /// <summary>
	  /// Only characteristics which shares the same measurement selection as the selected
	  /// characteristic.
	  /// </summary>
	  AllCharacteristicsWithCommonMeasurementSelection = 6,

	  /// <summary>
	  /// Evaluations based on the characteristic specified by the <see cref="MultiCharacteristicElement.Targets"/> property.
	  /// </summary>
	  AllDependentCharacteristics = 7,

	  /// <summary>
	  /// Evaluations based on the defects found for the selected characteristics.
	  /// </summary>
	  Defect = 8,

	  /// <summary>
	  /// The selected characteristics, each shown with its properties.
	  /// </summary>
	  CharacteristicToProperty = 9,
	}
}
