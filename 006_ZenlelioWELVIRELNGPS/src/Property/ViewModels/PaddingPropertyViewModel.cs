/*
 * Presents a Padding as four numeric fields, Left, Right, Top and Bottom, in the shared numeric
 * list editor. ToNumericCollectionConnector wraps the Padding connector so that each field reads
 * through GetValue and writes through SetValue, both keyed by side name. Values are shown and
 * entered in the current display unit.
 */
using Zenlelio.WELVIREL.Globals;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class PaddingPropertyViewModel : NumericValueListPropertyViewModel
	{
		/// <summary>
		/// Used when the given metadata is not a NumericPropertyMetadataAttribute. Fields cannot go
		/// below 0 and change in steps of 0.1.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute DefaultNumericMetadata = new UnitValuePropertyMetadataAttribute
		{
			MinValue = 0.0,
			CanEditAllValuesAtOnce = true,
			ResourceType = typeof(Padding),
			Step = 0.1
		};

		public PaddingPropertyViewModel( IPropertyConnector<Padding> model, IPropertyMetadata metadata = null ) : base( ToNumericCollectionConnector( model ), metadata as NumericPropertyMetadataAttribute ?? DefaultNumericMetadata )
		{
		}

		private static double GetPaddingValueByIndex( Padding padding, string name )
		{
			// Any name other than Left, Right or Top falls through to Bottom.
			switch ( name )
			{
				case "Left":
					return padding.Left.AsDisplayUnit();
				case "Right":
					return padding.Right.AsDisplayUnit();
				case "Top":
					return padding.Top.AsDisplayUnit();
				default:
					return padding.Bottom.AsDisplayUnit();
			}
		}

		private static IEnumerable<double> GetValue( IPropertyConnector<Padding> propertyConnector, string name )
		{
			// Yields one value per selected Padding, so paddings that differ give differing values
			// for the same side.
			return propertyConnector.Values.Select( padding => GetPaddingValueByIndex( padding, name ) );
		}

		private static void SetValue( IPropertyConnector<Padding> propertyConnector, string name, double value )
		{
			// The entered number is treated as being in the display unit, the same unit
			// GetPaddingValueByIndex converts to when reading.
			PageUnit unit = UnitValue.DisplayUnit;

			// Each Padding is replaced by a new one in which only the named side changes. The
			// constructor is called with top, left, right and bottom in that order.
			propertyConnector.Values = propertyConnector.Values.Select( padding =>
			{
				switch ( name )
				{
					case "Left":
						return new Padding( padding.Top, new UnitValue( value, unit ), padding.Right, padding.Bottom );
					case "Right":
						return new Padding( padding.Top, padding.Left, new UnitValue( value, unit ), padding.Bottom );
					case "Top":
						return new Padding( new UnitValue( value, unit ), padding.Left, padding.Right, padding.Bottom );
					default:
						return new Padding( padding.Top, padding.Left, padding.Right, new UnitValue( value, unit ) );
				}

			} );
		}

		public static IPropertyConnector ToNumericCollectionConnector( IPropertyConnector<Padding> propertyConnector )
		{
			// The name array fixes the field order and the names passed to GetValue and SetValue.
			return new SpecializedPropertyConnector<Padding, double>( propertyConnector, new[] { "Left", "Right", "Top", "Bottom" }, GetValue, SetValue );
		}
	}
}
