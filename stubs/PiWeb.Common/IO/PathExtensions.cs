// Stand-in for path helpers of the outside namespace Zenlelio.WELVIREL.PiWeb.Common.IO.
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public static class PathExtensions
	{
		/// <summary>
		/// <see langword="true"/> when both texts name the same file: their full paths are equal, ignoring case on Windows.
		/// </summary>
		public static bool IsPathEqual(this string path, string otherPath)
		{
			if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(otherPath))
				return string.IsNullOrEmpty(path) && string.IsNullOrEmpty(otherPath);

			var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return string.Equals(Normalize(path), Normalize(otherPath), comparison);
		}

		private static string Normalize(string path)
		{
			try
			{
				return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			}
			catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException || exception is PathTooLongException)
			{
				return path;
			}
		}
	}
}
