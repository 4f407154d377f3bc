using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	/// <summary>
	/// Defines the view model of a property editor able to work with a property connector which can get and set a unit value.
	/// </summary>
	public class UnitValuePropertyViewModel : NumericValuePropertyViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitValuePropertyViewModel" /> class.
		/// </summary>
		/// <param name="model">The property connector to work with.</param>
		/// <param name="metadata">Optional metadata to adjust the appearance of the editor.</param>
		public UnitValuePropertyViewModel(IPropertyConnector<UnitValue> model, IPropertyMetadata metadata = null)
			: base(
				ToNumericConnector(model),
				metadata as NumericPropertyMetadataAttribute ?? DefaultNumericMetadata)
		{
		}

		/// <summary>
		/// Converts a connector handling unit values to a connector handling doubles.
		/// </summary>
		/// <param name="propertyConnector">The connector to convert.</param>
		/// <returns>A property connector of doubles in the display unit.</returns>
		public static IPropertyConnector ToNumericConnector(IPropertyConnector<UnitValue> propertyConnector)
		{
			// The getter yields one double per selected value so the editor can show mixed values.
			// The setter writes one value to all of them through the single Value property, in the
			// display unit.
			return new UniversalPropertyConnector<double, UnitValue>(_ => 
				propertyConnector.Values.Select(value =>  value.AsDisplayUnit()),
				(_, value) =>
				{
					propertyConnector.Value = new UnitValue(value, UnitValue.DisplayUnit);
				},
				propertyConnector);
		}

		/// <summary>
		/// Used when the passed metadata is not numeric; its constructor leaves the range open from
		/// double.MinValue to double.MaxValue.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute DefaultNumericMetadata = new Metadata.UnitValuePropertyMetadataAttribute();
	}
}
