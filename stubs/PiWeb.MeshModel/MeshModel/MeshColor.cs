// Stand-in for the colour type of the outside mesh model library (Zenlelio.WELVIREL.PiWeb.MeshModel) and its
// conversions to and from WPF colours.
using System;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	/// <summary>
	/// An RGBA colour of a mesh model (colour scales, mesh colours).
	/// </summary>
	public struct MeshColor : IEquatable<MeshColor>
	{
		public MeshColor( byte r, byte g, byte b, byte a = 255 )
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

		public static MeshColor FromRgb( byte r, byte g, byte b ) => new MeshColor( r, g, b );

		public static implicit operator MeshColor( System.Windows.Media.Color color ) => new MeshColor( color.R, color.G, color.B, color.A );

		public static implicit operator System.Windows.Media.Color( MeshColor color ) => System.Windows.Media.Color.FromArgb( color.A, color.R, color.G, color.B );

		public static bool operator ==( MeshColor a, MeshColor b ) => a.Equals( b );
		public static bool operator !=( MeshColor a, MeshColor b ) => !a.Equals( b );
		public bool Equals( MeshColor other ) => R == other.R && G == other.G && B == other.B && A == other.A;
		public override bool Equals( object obj ) => obj is MeshColor other && Equals( other );
		public override int GetHashCode() => R << 24 | G << 16 | B << 8 | A;
	}

	public static class ColorExtensions
	{
		public static MeshColor ToMeshColor( this System.Windows.Media.Color color ) => color;

		public static System.Windows.Media.Color ToWpfColor( this MeshColor color ) => color;
	}
}
