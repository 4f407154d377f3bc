// Stand-in for the outside structs Zenlelio.DortaRa.SimpleX.Color3 and Color4: RGB and RGBA colours with byte channels.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Color3 : IEquatable<Color3>
	{
		private Color3( byte r, byte g, byte b )
		{
			R = r;
			G = g;
			B = b;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }

		public static Color3 Black => FromRgb( 0, 0, 0 );
		public static Color3 White => FromRgb( 255, 255, 255 );
		public static Color3 Gray => FromRgb( 128, 128, 128 );
		public static Color3 LightGray => FromRgb( 211, 211, 211 );

		public static Color3 FromRgb( byte r, byte g, byte b ) => new Color3( r, g, b );

		public static bool operator ==( Color3 a, Color3 b ) => a.Equals( b );
		public static bool operator !=( Color3 a, Color3 b ) => !a.Equals( b );
		public bool Equals( Color3 other ) => R == other.R && G == other.G && B == other.B;
		public override bool Equals( object obj ) => obj is Color3 other && Equals( other );
		public override int GetHashCode() => R << 16 | G << 8 | B;
	}

	public struct Color4 : IEquatable<Color4>
	{
		private Color4( byte r, byte g, byte b, byte a )
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public static Color4 Transparent => new Color4( 0, 0, 0, 0 );

		public static Color4 FromRgba( byte r, byte g, byte b, byte a ) => new Color4( r, g, b, a );

		public static bool operator ==( Color4 a, Color4 b ) => a.Equals( b );
		public static bool operator !=( Color4 a, Color4 b ) => !a.Equals( b );
		public bool Equals( Color4 other ) => R == other.R && G == other.G && B == other.B && A == other.A;
		public override bool Equals( object obj ) => obj is Color4 other && Equals( other );
		public override int GetHashCode() => R << 24 | G << 16 | B << 8 | A;
	}
}
