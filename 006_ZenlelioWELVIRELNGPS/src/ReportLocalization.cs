using System;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	/// Provides methods for localizing key-based strings.
	/// </summary>
	public static class ReportLocalization {
		/// <summary>
		/// Resolves key-based strings in ngps xml files, e.g: value= "&lt;SpatialDistanceMeasure_Name&gt;"
		/// </summary>
		/// <param name="value">The string that maybe contains a unlocalized key.</param>
		/// <returns>The localized value for the resource key, if not found, returns the given parameter.</returns>
		public static string ResolveLocalizedString(string value) {
			string localizedString = value;

			// Only values wrapped in angle brackets are treated as keys, e.g. "<Key_Name>" looks
			// up "Key_Name"; null and plain text are returned unchanged.
			if (localizedString != null && localizedString.StartsWith("<") && localizedString.EndsWith(">")) {
				localizedString = GetLocalizationResource(localizedString.Substring(1, localizedString.Length - 2));
				// An unknown key keeps the original bracketed text rather than showing an empty
				// string.
				if (String.IsNullOrEmpty(localizedString)) {
					localizedString = value;
				}
			}

			return localizedString;
		}

		/// <summary>
		/// Get the localization resource by the given name.
		/// </summary>
		/// <param name="name"></param>
		public static string GetLocalizationResource(string name) {
			return ResourceHelper.Get(typeof(ReportLocalization), name);
		}
	}
}
