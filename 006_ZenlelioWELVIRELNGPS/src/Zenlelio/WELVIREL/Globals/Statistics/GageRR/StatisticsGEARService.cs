/*
 * Internal gage study types: a result that records its measurement count and texts, and fills them
 * by running a check against a configuration. A result grade ranges from unknown through not
 * capable.
 */
using Zenlelio.WELVIREL.PiWeb.Common;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR {
	internal interface IGageStudyResult {
		int? NumberOfMeasurements { get; set; }
		string StudyResultText { get; set; }
		string StudyDetailText { get; set; }
		string StudyResultCheckList { get; set; }
		void PerformCheck(GageStudyConfiguration configuration);
	}

	internal enum GageStudyResult {
		Unknown,
		Capable,
		PartlyCapable,
		NotCapable
	}
}
