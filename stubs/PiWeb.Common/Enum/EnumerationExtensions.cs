// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Enum.EnumerationExtensions: flag tests and changes on enum values.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Enum
{
	public static class EnumerationExtensions
	{
		/// <summary>
		/// <see langword="true"/> when all bits of <paramref name="flag"/> are set in <paramref name="value"/>.
		/// </summary>
		public static bool Has<T>(this T value, T flag) where T : struct, System.Enum
		{
			var bits = ToBits(flag);
			return (ToBits(value) & bits) == bits;
		}

		public static T Add<T>(this T value, T flag) where T : struct, System.Enum
		{
			return FromBits<T>(ToBits(value) | ToBits(flag));
		}

		public static T Remove<T>(this T value, T flag) where T : struct, System.Enum
		{
			return FromBits<T>(ToBits(value) & ~ToBits(flag));
		}

		private static ulong ToBits<T>(T value) where T : struct, System.Enum
		{
			return Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static T FromBits<T>(ulong bits) where T : struct, System.Enum
		{
			return (T)System.Enum.ToObject(typeof(T), bits);
		}
	}
}
