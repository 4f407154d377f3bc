// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.FileExtensionFilter (for the file dialog
// messages): a file type filter of a file dialog, a description and its file patterns, with the filters used often.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public class FileExtensionFilter
	{
		/// <summary>
		/// The filters used often; they can be combined into one filter.
		/// </summary>
		[Flags]
		public enum CommonFilter
		{
			AnyFile = 1,
			Xml = 2,
			Pdf = 4,
			Excel = 8,
			Image = 16,
			Vector = 32,
			Qdb = 64,
			Dfm = 128,
			Dfs = 256,
			AnyQdb = Qdb | Dfm | Dfs
		}

		private static readonly Dictionary<CommonFilter, string> Patterns = new Dictionary<CommonFilter, string>
		{
			{ CommonFilter.AnyFile, "*.*" },
			{ CommonFilter.Xml, "*.xml" },
			{ CommonFilter.Pdf, "*.pdf" },
			{ CommonFilter.Excel, "*.xlsx;*.xls" },
			{ CommonFilter.Image, "*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff" },
			{ CommonFilter.Vector, "*.emf;*.wmf" },
			{ CommonFilter.Qdb, "*.qdb" },
			{ CommonFilter.Dfm, "*.dfm" },
			{ CommonFilter.Dfs, "*.dfs" }
		};

		public FileExtensionFilter(string description, string extensions, bool showExtensions)
		{
			Description = description;
			Extensions = (extensions ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			ShowExtensions = showExtensions;
		}

		public string Description { get; }

		/// <summary>The file patterns (e.g. "*.png", "*.jpg"), given to the constructor separated by ';'.</summary>
		public IReadOnlyList<string> Extensions { get; }

		/// <summary>True when the patterns are shown after the description.</summary>
		public bool ShowExtensions { get; }

		/// <summary>
		/// Creates the filter of the given common filters; its description is the localized text of their names.
		/// </summary>
		public static FileExtensionFilter Create(CommonFilter filter)
		{
			var parts = Patterns.Keys.Where(f => (filter & f) == f).ToArray();
			var description = string.Join(", ", parts.Select(f => ResourceHelper.Get(typeof(FileExtensionFilter), f.ToString())));
			var extensions = string.Join(";", parts.SelectMany(f => Patterns[f].Split(';')).Distinct());
			return new FileExtensionFilter(description, extensions, true);
		}
	}
}
