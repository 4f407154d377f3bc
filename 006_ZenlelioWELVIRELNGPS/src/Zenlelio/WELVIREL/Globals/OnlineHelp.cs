using System.Globalization;
using System.IO;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Finds the language-specific folder of help and sample files.
	/// </summary>
	public static class OnlineHelp
	{
		/// <summary>
		/// Returns the sub folder of <paramref name="basePath"/> named after the culture or one of its parent
		/// cultures (for example "de-DE", then "de"), else the "en" sub folder, else <paramref name="basePath"/> itself.
		/// </summary>
		public static string GetDirectoryPathByCulture(CultureInfo culture, string basePath)
		{
			for (var current = culture; current != null && !string.IsNullOrEmpty(current.Name); current = current.Parent)
			{
				var path = Path.Combine(basePath, current.Name);
				if (Directory.Exists(path))
					return path;
			}

			var englishPath = Path.Combine(basePath, "en");
			return Directory.Exists(englishPath) ? englishPath : basePath;
		}
	}
}
