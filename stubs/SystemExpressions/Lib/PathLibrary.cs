// Stand-in for the outside expression library: path functions that accept null and bad paths.
using System;
using System.IO;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Lib
{
	/// <summary>
	/// Like <see cref="Path"/>, but a null or invalid path gives null instead of an exception.
	/// </summary>
	public static class PathLibrary
	{
		public static string GetFileNameWithoutExtension(string path)
		{
			return Guard(path, Path.GetFileNameWithoutExtension);
		}

		public static string GetDirectoryName(string path)
		{
			return Guard(path, Path.GetDirectoryName);
		}

		private static string Guard(string path, Func<string, string> function)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			try
			{
				return function(path);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (PathTooLongException)
			{
				return null;
			}
		}
	}
}
