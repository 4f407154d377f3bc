// Stand-in for the outside colour scale types of Zenlelio.WELVIREL.PiWeb.MeshModel: a value-to-colour mapping made of
// entries (value, colour left and right of it), with linear or stepped interpolation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public enum ColorScaleInterpolation
	{
		Linear,
		None
	}

	public sealed class ColorScaleEntry
	{
		public ColorScaleEntry( float value, MeshColor color ) : this( value, color, color )
		{
		}

		public ColorScaleEntry( float value, MeshColor leftColor, MeshColor rightColor )
		{
			Value = value;
			LeftColor = leftColor;
			RightColor = rightColor;
		}

		public float Value { get; }

		/// <summary>
		/// The colour just below the value.
		/// </summary>
		public MeshColor LeftColor { get; }

		/// <summary>
		/// The colour just above the value.
		/// </summary>
		public MeshColor RightColor { get; }
	}

	/// <summary>
	/// The colours between two values.
	/// </summary>
	public sealed class ColorSpan
	{
		public ColorSpan( float start, float end, MeshColor startColor, MeshColor endColor )
		{
			Start = start;
			End = end;
			StartColor = startColor;
			EndColor = endColor;
		}

		public float Start { get; }
		public float End { get; }
		public MeshColor StartColor { get; }
		public MeshColor EndColor { get; }

		public MeshColor GetColor( float value, ColorScaleInterpolation interpolation )
		{
			if( End == Start )
				return StartColor;
			var t = Math.Max( 0f, Math.Min( 1f, ( value - Start ) / ( End - Start ) ) );
			if( interpolation == ColorScaleInterpolation.None )
				return t < 1f ? StartColor : EndColor;
			return new MeshColor( Lerp( StartColor.R, EndColor.R, t ), Lerp( StartColor.G, EndColor.G, t ), Lerp( StartColor.B, EndColor.B, t ), Lerp( StartColor.A, EndColor.A, t ) );
		}

		public MeshColor GetColor( double value, ColorScaleInterpolation interpolation ) => GetColor( (float)value, interpolation );

		private static byte Lerp( byte a, byte b, float t ) => (byte)Math.Round( a + ( b - a ) * t );
	}

	public sealed class ColorScale
	{
		public ColorScale( string name, MeshColor invalidColor, IEnumerable<ColorScaleEntry> entries, ColorScaleInterpolation interpolation = ColorScaleInterpolation.Linear )
		{
			Name = name ?? "";
			InvalidColor = invalidColor;
			Entries = ( entries ?? Enumerable.Empty<ColorScaleEntry>() ).OrderBy( e => e.Value ).ToArray();
			Interpolation = interpolation;
		}

		public string Name { get; }

		/// <summary>
		/// The colour for values the scale cannot place (NaN).
		/// </summary>
		public MeshColor InvalidColor { get; }

		/// <summary>
		/// The entries, by ascending value.
		/// </summary>
		public ColorScaleEntry[] Entries { get; }

		public ColorScaleInterpolation Interpolation { get; }

		/// <summary>
		/// The value of the first entry (0 without entries).
		/// </summary>
		public float MinValue => Entries.Length > 0 ? Entries[0].Value : 0f;

		/// <summary>
		/// The value of the last entry (0 without entries).
		/// </summary>
		public float MaxValue => Entries.Length > 0 ? Entries[Entries.Length - 1].Value : 0f;

		public MeshColor GetColor( float value )
		{
			if( float.IsNaN( value ) || Entries.Length == 0 )
				return InvalidColor;
			if( value <= Entries[0].Value )
				return Entries[0].LeftColor;
			var last = Entries[Entries.Length - 1];
			if( value >= last.Value )
				return last.RightColor;
			for( var i = 0; i + 1 < Entries.Length; i++ )
			{
				var a = Entries[i];
				var b = Entries[i + 1];
				if( value >= a.Value && value <= b.Value )
					return new ColorSpan( a.Value, b.Value, a.RightColor, b.LeftColor ).GetColor( value, Interpolation );
			}

			return InvalidColor;
		}

		public System.Windows.Media.Color GetWpfColor( float value ) => GetColor( value );
	}
}
