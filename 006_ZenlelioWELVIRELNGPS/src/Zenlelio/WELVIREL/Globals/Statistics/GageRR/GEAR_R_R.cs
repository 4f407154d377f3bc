/*
 * Gage R&R settings: calculation method, the reference figure, and significance level.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR {
	public enum CalculationMethod {
		ARM,
		ANOVA
	}

	public enum ReferenceFigure {
		Tolerance,
		ProcessVariation,
		TotalVariation
	}

	public enum SignificanceLevel {
		SignificanceLevel99Percent,
		SignificanceLevel9973Percent
	}
}
