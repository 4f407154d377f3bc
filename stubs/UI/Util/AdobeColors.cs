// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.AdobeColors: conversion of colors to and from
// hue, saturation and lightness.
using System;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class AdobeColors
	{
		/// <summary>A color as hue (0..1 of the full turn), saturation and lightness (each 0..1), with alpha.</summary>
		public sealed class HSL
		{
			private double _H;
			private double _S;
			private double _L;

			public double H { get => _H; set => _H = Clamp(value); }

			public double S { get => _S; set => _S = Clamp(value); }

			public double L { get => _L; set => _L = Clamp(value); }

			public byte A { get; set; } = 255;

			public static HSL FromRGB(Color color)
			{
				double r = color.R / 255.0, g = color.G / 255.0, b = color.B / 255.0;
				double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
				var hsl = new HSL { A = color.A, L = (max + min) / 2 };
				var delta = max - min;
				if (delta <= 0)
					return hsl;

				hsl.S = hsl.L <= 0.5 ? delta / (max + min) : delta / (2 - max - min);
				double hue;
				if (max == r)
					hue = (g - b) / delta + (g < b ? 6 : 0);
				else if (max == g)
					hue = (b - r) / delta + 2;
				else
					hue = (r - g) / delta + 4;
				hsl.H = hue / 6;
				return hsl;
			}

			public Color ToRGB()
			{
				if (S <= 0)
				{
					var grey = ToByte(L);
					return Color.FromArgb(A, grey, grey, grey);
				}

				var q = L < 0.5 ? L * (1 + S) : L + S - L * S;
				var p = 2 * L - q;
				return Color.FromArgb(A, ToByte(HueToChannel(p, q, H + 1.0 / 3)), ToByte(HueToChannel(p, q, H)), ToByte(HueToChannel(p, q, H - 1.0 / 3)));
			}

			private static double HueToChannel(double p, double q, double t)
			{
				if (t < 0) t += 1;
				if (t > 1) t -= 1;
				if (t < 1.0 / 6) return p + (q - p) * 6 * t;
				if (t < 0.5) return q;
				if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
				return p;
			}

			private static double Clamp(double value) => value < 0 ? 0 : value > 1 ? 1 : value;

			private static byte ToByte(double value) => (byte)Math.Round(Clamp(value) * 255);
		}
	}
}
