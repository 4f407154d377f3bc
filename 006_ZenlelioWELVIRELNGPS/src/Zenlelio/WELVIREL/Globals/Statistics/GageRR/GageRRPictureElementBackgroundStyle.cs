/*
 * Picks a status image (OK, warning or error) as the background of a picture element that shows a
 * Gage R&R result. On each update it clears the image, reads the element's calculated value and
 * its primary system variable, and resolves that variable to a top-level name. It also loads the
 * study configuration of the page's report. Text results are compared with localized result
 * strings, while numeric values go to the configured check that matches the variable. The check's
 * GageStudyResult is then turned into an image by the second CalculateStatusImage overload.
 */
using System;
using System.Drawing.Design;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	/// <summary>
	/// The <see cref="PictureElementBackgroundStyle"/> of a <see cref="GageRRPictureElementBackgroundStyle"/>.
	/// </summary>
	public sealed class GageRRPictureElementBackgroundStyle : PictureElementBackgroundStyle
	{
		/// <summary>
		/// Holds the base style definition cast to the Gage R&amp;R type; it is filled on first
		/// access through StyleDefinition and reused afterwards.
		/// </summary>
		private GageRRPictureBackgroundStyle _StyleDefinition;
		/// <summary>
		/// Gets the style definition.
		/// </summary>
		/// <value>
		/// The style definition.
		/// </value>
		private GageRRPictureBackgroundStyle StyleDefinition => _StyleDefinition ?? (_StyleDefinition = (GageRRPictureBackgroundStyle) base.StyleDefinition);

		/// <summary>
		/// <see cref="Style.Update(Element)"/>
		/// </summary>
		public override void Update(Element targetElement)
		{
			// Update does nothing else, so the background is recomputed from scratch on every
			// update.
			CalculateStatusImage(targetElement);
		}

		private void CalculateStatusImage(Element parent)
		{
			// Cleared first so that every early return below leaves no image from a previous
			// update.
			BackgroundImage = null;
			if (StyleDefinition.StatusImages == null || parent.Page == null) return;

			// This is null when the element is not an ILabelElement, which makes the guard below
			// return.
			var value = ((parent as ILabelElement)?.CalculatedValue);

			var evaluated = (parent as IWritableSystemVarConnectedElement)?.PrimaryVariable;
			var study = GageStudyConfiguration.GetConfiguration(parent.Page.Report);

			// Resolves the primary variable expression to its top-level system variable; when none
			// is found, the name becomes empty and the method returns.
			var topLevelSystemVariable = SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariable(evaluated, parent.Page.Report.SystemInformation);
			evaluated = topLevelSystemVariable?.Name ?? "";

			if (string.IsNullOrEmpty(evaluated) ||
				value == null ||
				study == null)
				return;

			// A string bound to any variable other than the three ResultText names falls through
			// to the double conversion below.
			if (value is string strValue)
			{
				if (evaluated == "Statistics.GageRR.Type1Study.ResultText" || evaluated == "Statistics.GageRR.Type2Study.ResultText" || evaluated == "Statistics.GageRR.Type3Study.ResultText")
				{
					// Matching ignores case; a result text that matches none of the three
					// localized strings ends with no image because of the return after these
					// checks.
					if (string.Equals(strValue, ResourceHelper.Get<GageRRSystemVars>("StudyResultAcceptable"), StringComparison.OrdinalIgnoreCase))
					{
						BackgroundImage = StyleDefinition.StatusImages.OKImage;
						return;
					}
					if (string.Equals(strValue, ResourceHelper.Get<GageRRSystemVars>("StudyResultPartlyAcceptable"), StringComparison.OrdinalIgnoreCase))
					{
						BackgroundImage = StyleDefinition.StatusImages.WarningImage;
						return;
					}
					if (string.Equals(strValue, ResourceHelper.Get<GageRRSystemVars>("StudyResultNotAcceptable"), StringComparison.OrdinalIgnoreCase))
					{
						BackgroundImage = StyleDefinition.StatusImages.ErrorImage;
					}
					return;
				}
			}

			// An int bound to a variable other than the two NDC names falls through and is
			// converted to double below.
			if (value is int iRes)
			{
				switch (evaluated)
				{
					case "Statistics.GageRR.Type2Study.NDC":
						// The first argument differs per check: false here and for CG and CGK,
						// true for bias, resolution and the percentage values, while the count
						// checks take only the value.
						BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.NDCCheck.CalculateStatus(false, iRes));
						return;
					case "Statistics.GageRR.Type3Study.NDC":
						BackgroundImage = CalculateStatusImage(study.Type3StudyConfiguration.NDCCheck.CalculateStatus(false, iRes));
						return;
				}
			}

			// try to convert the value to double
			if (!TypeTools.TryConvertValue(value, SystemVarDataType.Double, out value))
				return;

			// The cast expects TryConvertValue to have replaced value with a boxed double.
			var checkValue = (double) value;
			switch (evaluated)
			{
				case "Statistics.GageRR.Type1Study.BIAS":
					BackgroundImage = CalculateStatusImage(study.Type1StudyConfiguration.BiasCheck.CalculateStatus(true,checkValue));
					break;
				case "Statistics.GageRR.Type1Study.RE":
				// Both the Type 1 resolution variable and the general RE variable are judged by
				// the Type 1 resolution check.
				case "Statistics.GageRR.RE":
					BackgroundImage = CalculateStatusImage(study.Type1StudyConfiguration.ResolutionCheck.CalculateStatus(true,checkValue));
					break;
				case "Statistics.GageRR.Type1Study.CG":
					BackgroundImage = CalculateStatusImage(study.Type1StudyConfiguration.CgCheck.CalculateStatus(false,checkValue));
					break;
				case "Statistics.GageRR.Type1Study.CGK":
					BackgroundImage = CalculateStatusImage(study.Type1StudyConfiguration.CgkCheck.CalculateStatus(false,checkValue));
					break;
				case "Statistics.GageRR.Type1Study.NumberOfMeasurements":
					BackgroundImage = CalculateStatusImage(study.Type1StudyConfiguration.NumberMeasurementsCheck.CalculateStatus(checkValue));
					break;
				case "Statistics.GageRR.Type2Study.RR_P":
										BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.RRCheck.CalculateStatus(true, checkValue));
					break;
				case "Statistics.GageRR.Type2Study.EV_P":
										BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.EVCheck.CalculateStatus(true, checkValue));
					break;
				case "Statistics.GageRR.Type2Study.AV_P":
										BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.AVCheck.CalculateStatus(true, checkValue));
					break;
				case "Statistics.GageRR.Type2Study.NumberOfParts":
					BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.NumberPartsCheck.CalculateStatus(checkValue));
					break;
				case "Statistics.GageRR.Type2Study.NumberOfTrials":
					BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.NumberTrialsCheck.CalculateStatus(checkValue));
					break;
				case "Statistics.GageRR.Type2Study.NumberOfAppraisers":
					BackgroundImage = CalculateStatusImage(study.Type2StudyConfiguration.NumberAppraisersCheck.CalculateStatus(checkValue));
					break;
				// Type 3 has no AV_P or NumberOfAppraisers case, so those variables, like any
				// unlisted name, leave the background empty.
				case "Statistics.GageRR.Type3Study.RR_P":
										BackgroundImage = CalculateStatusImage(study.Type3StudyConfiguration.RRCheck.CalculateStatus(true, checkValue));
					break;
				case "Statistics.GageRR.Type3Study.EV_P":
										BackgroundImage = CalculateStatusImage(study.Type3StudyConfiguration.EVCheck.CalculateStatus(true, checkValue));
					break;
				case "Statistics.GageRR.Type3Study.NumberOfParts":
					BackgroundImage = CalculateStatusImage(study.Type3StudyConfiguration.NumberPartsCheck.CalculateStatus(checkValue));
					break;
				case "Statistics.GageRR.Type3Study.NumberOfTrials":
					BackgroundImage = CalculateStatusImage(study.Type3StudyConfiguration.NumberTrialsCheck.CalculateStatus(checkValue));
					break;
			}
		}

		/// <summary>
		/// Maps a check result to the matching image of the style's status image set; any other
		/// result returns null, which leaves the element without a background.
		/// </summary>
		private MemoryEfficientImage CalculateStatusImage(GageStudyResult value)
		{
			switch (value)
			{
				case GageStudyResult.Capable:
					return StyleDefinition.StatusImages.OKImage;
				case GageStudyResult.NotCapable:
					return StyleDefinition.StatusImages.ErrorImage;
				case GageStudyResult.PartlyCapable:
					return StyleDefinition.StatusImages.WarningImage;
				default:
					return null;
			}
		}
	}
}
