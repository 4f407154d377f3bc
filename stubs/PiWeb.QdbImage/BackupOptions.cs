// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.QdbImage.BackupOptions: what a backup holds and where it goes.
using System;

namespace Zenlelio.WELVIREL.PiWeb.QdbImage
{
	public class BackupOptions
	{
		/// <summary>The archive to write.</summary>
		public string FileName { get; set; }

		public bool IncludeMeasurements { get; set; } = true;

		/// <summary>Stores the part paths relative to the topmost backed up part instead of from the root.</summary>
		public bool ExportRelativePaths { get; set; }

		/// <summary>Only measurements at or after this time, when given.</summary>
		public DateTime? MeasurementStartTime { get; set; }

		/// <summary>Only measurements at or before this time, when given.</summary>
		public DateTime? MeasurementEndTime { get; set; }

		public bool IncludeInspectionPlanRawData { get; set; }

		public bool IncludeMeasurementRawData { get; set; }

		public bool IncludeMeasurementValueRawData { get; set; }
	}
}
