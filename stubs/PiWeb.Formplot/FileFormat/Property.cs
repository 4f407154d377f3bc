// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property and PropertyCollection:
// named values stored with a plot (or a defect). The value is kept as the text it was written with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public sealed class Property
	{
		private readonly string _Value;

		private Property( string name, string value, string description )
		{
			Name = name ?? throw new ArgumentNullException( nameof( name ) );
			_Value = value ?? "";
			Description = string.IsNullOrEmpty( description ) ? null : description;
		}

		public string Name { get; }

		public string Description { get; }

		/// <summary>
		/// The value: an integer, a number or a date when the stored text reads as one (invariant culture), else the text.
		/// </summary>
		public object Value
		{
			get
			{
				if( long.TryParse( _Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer ) )
					return integer;
				if( double.TryParse( _Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number ) )
					return number;
				if( DateTime.TryParse( _Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date ) && _Value.Length >= 8 && _Value.Contains( "-" ) )
					return date;
				return _Value;
			}
		}

		/// <summary>
		/// The value as the text it was stored with.
		/// </summary>
		public string GetStringValue() => _Value;

		public static Property Create( string name, string value, string description = null ) => new Property( name, value, description );

		public override string ToString() => Name + " = " + _Value;
	}

	public sealed class PropertyCollection : IEnumerable<Property>
	{
		private readonly List<Property> _Properties = new List<Property>();

		public int Count => _Properties.Count;

		/// <summary>
		/// The first property with the given name, or null.
		/// </summary>
		public Property this[ string name ] => _Properties.FirstOrDefault( p => string.Equals( p.Name, name, StringComparison.Ordinal ) );

		/// <summary>
		/// Replaces all properties with the given ones.
		/// </summary>
		public void Set( IEnumerable<Property> properties )
		{
			var copy = properties?.Where( p => p != null ).ToArray() ?? new Property[0];
			_Properties.Clear();
			_Properties.AddRange( copy );
		}

		public void Set( params Property[] properties ) => Set( (IEnumerable<Property>)properties );

		public IEnumerator<Property> GetEnumerator() => _Properties.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
