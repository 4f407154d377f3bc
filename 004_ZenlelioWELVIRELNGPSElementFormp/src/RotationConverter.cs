/*
 * Converts between a Vector3D of radians and a text of degrees separated by semicolons, for
 * display and entry in a property grid. ConvertTo writes each angle with at most two decimals, and
 * ConvertFrom reads such a text back into radians. A value sent through both directions can
 * therefore lose precision past the second decimal.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Shows a plot rotation, stored in radians, as three angles in degrees ("x; y; z") and reads
	/// such a text back.
	/// </summary>
	public class RotationConverter : TypeConverter
	{
		private const string Separator = "; ";

		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
		}

		public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
		{
			return destinationType == typeof( string ) || base.CanConvertTo( context, destinationType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( !( value is string text ) )
				return base.ConvertFrom( context, culture, value );

			// The text is split on ';' alone and each piece is trimmed, so "10;20;30" and "10; 20;
			// 30" both read. Empty pieces, such as the one after a trailing ';', are dropped
			// before the count check. A piece that is not a number makes double.Parse throw.
			var parts = text.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries )
				.Select( part => double.Parse( part.Trim(), NumberStyles.Float, culture ?? CultureInfo.CurrentCulture ) )
				.ToArray();

			if( parts.Length != 3 )
				throw new FormatException( "A rotation needs three angles." );

			// Degrees are multiplied by π/180, so "90; 0; 180" gives (π/2, 0, π).
			return new Vector3D( parts[ 0 ] * Math.PI / 180, parts[ 1 ] * Math.PI / 180, parts[ 2 ] * Math.PI / 180 );
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType != typeof( string ) || !( value is Vector3D rotation ) )
				return base.ConvertTo( context, culture, value, destinationType );

			culture = culture ?? CultureInfo.CurrentCulture;
			// "0.##" rounds to two decimals and drops trailing zeros: 0.5 rad gives "28.65" and π
			// gives "180".
			return string.Join( Separator,
				( rotation.X * 180 / Math.PI ).ToString( "0.##", culture ),
				( rotation.Y * 180 / Math.PI ).ToString( "0.##", culture ),
				( rotation.Z * 180 / Math.PI ).ToString( "0.##", culture ) );
		}
	}
}
