// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.StringLogicalComparer: compares texts the way
// people read them, numbers inside by their value ("Item 2" before "Item 10"), letters without regard to case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public sealed class StringLogicalComparer : IComparer<string>, IComparer
	{
		public static readonly StringLogicalComparer Default = new StringLogicalComparer();

		public int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					var startX = i;
					var startY = j;
					while (i < x.Length && char.IsDigit(x[i]))
						i++;
					while (j < y.Length && char.IsDigit(y[j]))
						j++;

					var result = CompareNumbers(x.Substring(startX, i - startX), y.Substring(startY, j - startY));
					if (result != 0)
						return result;
				}
				else
				{
					var result = string.Compare(x[i].ToString(), y[j].ToString(), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
					if (result != 0)
						return result;

					i++;
					j++;
				}
			}

			var lengthResult = (x.Length - i).CompareTo(y.Length - j);
			return lengthResult != 0 ? lengthResult : string.CompareOrdinal(x, y);
		}

		int IComparer.Compare(object x, object y)
		{
			return Compare(x?.ToString(), y?.ToString());
		}

		private static int CompareNumbers(string x, string y)
		{
			var trimmedX = x.TrimStart('0');
			var trimmedY = y.TrimStart('0');
			if (trimmedX.Length != trimmedY.Length)
				return trimmedX.Length.CompareTo(trimmedY.Length);

			var result = string.CompareOrdinal(trimmedX, trimmedY);
			return result != 0 ? System.Math.Sign(result) : x.Length.CompareTo(y.Length);
		}
	}
}
