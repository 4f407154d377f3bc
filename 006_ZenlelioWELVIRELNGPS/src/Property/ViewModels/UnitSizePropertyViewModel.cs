using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;


namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	/// <summary>
	/// Defines the view model of a property editor able to work with a property connector which can get and set a unit size.
	/// </summary>
	public class UnitSizePropertyViewModel : NumericValueListPropertyViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitSizePropertyViewModel" /> class.
		/// </summary>
		/// <param name="model">The property connector to work with.</param>
		/// <param name="metadata">Optional metadata to adjust the appearance of the editor.</param>
		public UnitSizePropertyViewModel(IPropertyConnector<UnitSize> model, IPropertyMetadata metadata = null)
			: base(
				ToNumericCollectionConnector(model),
				metadata as NumericPropertyMetadataAttribute ?? DefaultNumericMetadata)
		{
		}

		/// <summary>
		/// Maps each collection entry name to one side of every selected size, converted to the
		/// display unit. Any name other than "Width" yields the height, so the list built in
		/// ToNumericCollectionConnector must hold only Width and Height.
		/// </summary>
		private static IEnumerable<double> GetValue(IPropertyConnector<UnitSize> propertyConnector, string name)
		{
			return propertyConnector.Values.Select(point =>
			{
				switch (name)
				{
					case "Width":
						return point.Width.AsDisplayUnit();
					default:
						return point.Height.AsDisplayUnit();
				}
			});
		}

		/// <summary>
		/// Rebuilds every selected size in the display unit, replacing only the edited side. With
		/// several elements selected, each keeps its own other side; for example, setting Width to
		/// 5 on sizes 2x3 and 4x7 gives 5x3 and 5x7.
		/// </summary>
		private static void SetValue(IPropertyConnector<UnitSize> propertyConnector, string name, double value)
		{
			var unit = UnitValue.DisplayUnit;
			propertyConnector.Values = propertyConnector.Values.Select(size =>
			{
				switch (name)
				{
					case "Width":
						return new UnitSize(value, size.Height.AsDisplayUnit(), unit);
					default:
						return new UnitSize(size.Width.AsDisplayUnit(), value, unit);
				}
			});

		}

		/// <summary>
		/// Converts a connector handling unit sizes to a connector handling a collection of doubles.
		/// </summary>
		/// <param name="propertyConnector">The connector to convert.</param>
		/// <returns>A property connector of a collection of doubles in the display unit. The collection refers to: Width, Height</returns>
		public static IPropertyConnector ToNumericCollectionConnector(IPropertyConnector<UnitSize> propertyConnector)
		{
			return new SpecializedPropertyConnector<UnitSize, double>(propertyConnector,
				new List<string>()
				{
					nameof(UnitSize.Width),
					nameof(UnitSize.Height),
				},
				GetValue, SetValue);
		}

		/// <summary>
		/// Used when no numeric metadata is passed in, limiting each side to the range 0 to 10000
		/// in the display unit.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute DefaultNumericMetadata = new Metadata.UnitValuePropertyMetadataAttribute()
		{
			MinValue = 0,
			MaxValue = 10000,
			ResourceType = typeof(UnitSize)
		};
	}
}
