/*
 * Draws a data bar behind a label that shows a gage study statistic, coloured by the result of the
 * matching check in the report's study configuration. Render reads the element's primary system
 * variable and its label value. GetStatisticProperties maps the variable's top-level name to one
 * check and returns whether that check is active, the full-scale value, the status colour and
 * optional lower and upper limits. Render then paints a background box, draws the bar through the
 * base class, and adds vertical marker lines at the limits, all scaled against that full-scale
 * value.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;
	using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
	using Zenlelio.WELVIREL.NGPS;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.Element.Label;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.UI.Colors;


	[System.ComponentModel.Browsable(true)]
	public sealed class GageRRDataBarBackgroundStyle : DataBarBackgroundStyle<GageRRDataBarBackgroundStyle, GageRRDataBarElementBackgroundStyle>
	{
		public override String Name => ResourceHelper.Get<GageRRDataBarBackgroundStyle>("GageRRDataBarBackgroundStyle_Name");


		public override Boolean Equals(Object obj)
		{
			// Requiring the exact type keeps an instance of another style type from comparing
			// equal to this one. GetHashCode stays base-only, which is consistent because equal
			// objects still share the base state.
			return obj is GageRRDataBarBackgroundStyle && base.Equals(obj);
		}


		public override Int32 GetHashCode()
		{
			return base.GetHashCode();
		}


		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// Render passes a colour computed from each check's status to the bar, so the
			// configurable colour is taken out of the property grid.
			propertyDescriptors.Remove("DataBarColor");
		}
	}


	public sealed class GageRRDataBarElementBackgroundStyle : DataBarElementBackgroundStyle<GageRRDataBarBackgroundStyle, GageRRDataBarElementBackgroundStyle>
	{
		/// <summary>
		/// Per-variable settings for one render. When IsActive is false, Render stops before
		/// reading any other field.
		/// </summary>
		private struct StatisticProperties
		{
			/// <summary>
			/// Leaves all other fields at their defaults, which is harmless only because Render
			/// returns on an inactive result.
			/// </summary>
			public static StatisticProperties Inactive => new StatisticProperties { IsActive = false };


			public StatisticProperties(Boolean isActive, Double highestValue, Color dataBarColor, Double? lowerLimit, Double? upperLimit)
			{
				IsActive = isActive;
				HighestValue = highestValue;
				DataBarColor = dataBarColor;
				LowerLimit = lowerLimit;
				UpperLimit = upperLimit;
			}


			public Boolean IsActive { get; private set; }
			public Double HighestValue { get; }
			public Color DataBarColor { get; }
			public Double? LowerLimit { get; }
			public Double? UpperLimit { get; }
		}


		/// <summary>
		/// Nothing is cached between renders; Render recomputes everything from the element and its
		/// report.
		/// </summary>
		public override void Update(Element targetElement)
		{
		}


		public override void Render(Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// The page is required to reach the report, its study configuration and its system
			// information.
			if (targetElement.Page == null) return;

			var primaryVariable = (targetElement as IWritableSystemVarConnectedElement)?.PrimaryVariable;

			var configuration = GageStudyConfiguration.GetConfiguration(targetElement.Page.Report);
			var value = GetValue(targetElement as ILabelElement);

			// If any input is missing, nothing is drawn at all, not even the background box.
			if (!value.HasValue || configuration == null || String.IsNullOrEmpty(primaryVariable))
			{
				return;
			}

			var stat = GetStatisticProperties(targetElement.Page.Report.SystemInformation, primaryVariable, configuration, value.Value);

			if (!stat.IsActive) return;

			// Sizes are in millimetres. The box is inset 1 mm at the top and bottom. Its width
			// spans the full element and is also used to place the limit lines.
			var barWidth = targetElement.Transform.Size.AsMm.Width - 0;
			var barHeight = targetElement.Transform.Size.AsMm.Height - 2;

			var rect = new Rect(0, 1, barWidth, barHeight);
			var borderPen = new Pen(Brushes.Black, 0.1);
			var brush = Brushes.WhiteSmoke;

			// The clip applies only to the background box and is popped before the bar and the
			// limit lines are drawn.
			dc.PushClip(targetElement.ElementPath);
			dc.DrawRectangle(brush, borderPen, rect);
			dc.Pop();

			var renderParameters = new RenderParameters(value.Value, 0, 0, stat.HighestValue, stat.DataBarColor, true, true);

			RenderBar(targetElement, renderParameters, dc);

			// Limit markers use a heavier pen than the box border and run the full element height,
			// outside the popped clip.
			borderPen = new Pen(Brushes.Black, 0.3);

			if (stat.LowerLimit.HasValue)
			{
				// Example: a CG limit of 1.33 with HighestValue 5 on a 50 mm bar gives x = 13.3
				// mm. A limit above HighestValue lands past the bar's right edge.
				var x = barWidth * stat.LowerLimit.Value / stat.HighestValue;
				dc.DrawLine(borderPen, new Point(x, 0), new Point(x, targetElement.Transform.Size.AsMm.Height));
			}

			if (stat.UpperLimit.HasValue)
			{
				var x = barWidth * stat.UpperLimit.Value / stat.HighestValue;
				dc.DrawLine(borderPen, new Point(x, 0), new Point(x, targetElement.Transform.Size.AsMm.Height));
			}
		}


		/// <summary>
		/// Maps the variable's top-level name to one check of the Type 1, 2 or 3 configuration. A
		/// null name, or any name without a case, returns Inactive, and nothing is drawn.
		/// </summary>
		private static StatisticProperties GetStatisticProperties(ISystemVarCollection systemVarCollection, String systemVar, GageStudyConfiguration config, Double value)
		{
			var sysVars = SystemExpressions.SystemExpressionEngine.ThreadInstance;
			var rootName = sysVars.ExtractTopLevelSystemVariable(systemVar, systemVarCollection)?.Name;

			switch (rootName)
			{
				/* Type 1 study */

				case "Statistics.GageRR.Type1Study.BIAS":
					// Ratio-style checks use a full scale of 1. The partly-capable limit becomes
					// the lower marker and the capability limit the upper marker.
					return new StatisticProperties(
						config.Type1StudyConfiguration.BiasCheck.Active,
						1,
						CalculateStatusColor(config.Type1StudyConfiguration.BiasCheck.CalculateStatus(true, value)),
						config.Type1StudyConfiguration.BiasCheck.PartlyCapabilityLimit,
						config.Type1StudyConfiguration.BiasCheck.CapabilityLimit);

				case "Statistics.GageRR.Type1Study.RE":
				// Two variable names share the Type 1 resolution check.
				case "Statistics.GageRR.RE":
					return new StatisticProperties(
						config.Type1StudyConfiguration.ResolutionCheck.Active,
						1,
						CalculateStatusColor(config.Type1StudyConfiguration.ResolutionCheck.CalculateStatus(true, value)),
						config.Type1StudyConfiguration.ResolutionCheck.PartlyCapabilityLimit,
						config.Type1StudyConfiguration.ResolutionCheck.CapabilityLimit);

				case "Statistics.GageRR.Type1Study.CG":
					// The CG scale is at least 5 and grows to the capability limit only when that
					// limit is larger. A limit of 1.33 keeps the scale at 5.
					return new StatisticProperties(
						config.Type1StudyConfiguration.CgCheck.Active,
						Math.Max(5, config.Type1StudyConfiguration.CgCheck.CapabilityLimit),
						CalculateStatusColor(config.Type1StudyConfiguration.CgCheck.CalculateStatus(false, value)),
						config.Type1StudyConfiguration.CgCheck.PartlyCapabilityLimit,
						config.Type1StudyConfiguration.CgCheck.CapabilityLimit);

				case "Statistics.GageRR.Type1Study.CGK":
					return new StatisticProperties(
						config.Type1StudyConfiguration.CgkCheck.Active,
						Math.Max(5, config.Type1StudyConfiguration.CgkCheck.CapabilityLimit),
						CalculateStatusColor(config.Type1StudyConfiguration.CgkCheck.CalculateStatus(false, value)),
						config.Type1StudyConfiguration.CgkCheck.PartlyCapabilityLimit,
						config.Type1StudyConfiguration.CgkCheck.CapabilityLimit);

				case "Statistics.GageRR.Type1Study.NumberOfMeasurements":
					// Count checks scale to the larger of their two limits, so the higher limit's
					// marker sits exactly at the right edge. Here the value is passed to
					// CalculateStatus without the boolean argument the other checks use.
					return new StatisticProperties(
						config.Type1StudyConfiguration.NumberMeasurementsCheck.Active,
						Math.Max(config.Type1StudyConfiguration.NumberMeasurementsCheck.LowerLimit, config.Type1StudyConfiguration.NumberMeasurementsCheck.UpperLimit),
						CalculateStatusColor(config.Type1StudyConfiguration.NumberMeasurementsCheck.CalculateStatus(value)),
						config.Type1StudyConfiguration.NumberMeasurementsCheck.LowerLimit,
						config.Type1StudyConfiguration.NumberMeasurementsCheck.UpperLimit);


				/* Type 2 study */

				case "Statistics.GageRR.Type2Study.RR_P":
					return new StatisticProperties(
						config.Type2StudyConfiguration.RRCheck.Active,
						1,
						CalculateStatusColor(config.Type2StudyConfiguration.RRCheck.CalculateStatus(true, value)),
						config.Type2StudyConfiguration.RRCheck.PartlyCapabilityLimit,
						config.Type2StudyConfiguration.RRCheck.CapabilityLimit);

				case "Statistics.GageRR.Type2Study.EV_P":
					return new StatisticProperties(
						config.Type2StudyConfiguration.EVCheck.Active,
						1,
						CalculateStatusColor(config.Type2StudyConfiguration.EVCheck.CalculateStatus(true, value)),
						config.Type2StudyConfiguration.EVCheck.PartlyCapabilityLimit,
						config.Type2StudyConfiguration.EVCheck.CapabilityLimit);

				case "Statistics.GageRR.Type2Study.AV_P":
					return new StatisticProperties(
						config.Type2StudyConfiguration.AVCheck.Active,
						1,
						CalculateStatusColor(config.Type2StudyConfiguration.AVCheck.CalculateStatus(true, value)),
						config.Type2StudyConfiguration.AVCheck.PartlyCapabilityLimit,
						config.Type2StudyConfiguration.AVCheck.CapabilityLimit);


				case "Statistics.GageRR.Type2Study.NumberOfParts":
					return new StatisticProperties(
						config.Type2StudyConfiguration.NumberPartsCheck.Active,
						Math.Max(config.Type2StudyConfiguration.NumberPartsCheck.LowerLimit, config.Type2StudyConfiguration.NumberPartsCheck.UpperLimit),
						CalculateStatusColor(config.Type2StudyConfiguration.NumberPartsCheck.CalculateStatus(value)),
						config.Type2StudyConfiguration.NumberPartsCheck.LowerLimit,
						config.Type2StudyConfiguration.NumberPartsCheck.UpperLimit);

				case "Statistics.GageRR.Type2Study.NumberOfTrials":
					return new StatisticProperties(
						config.Type2StudyConfiguration.NumberTrialsCheck.Active,
						Math.Max(config.Type2StudyConfiguration.NumberTrialsCheck.LowerLimit, config.Type2StudyConfiguration.NumberTrialsCheck.UpperLimit),
						CalculateStatusColor(config.Type2StudyConfiguration.NumberTrialsCheck.CalculateStatus(value)),
						config.Type2StudyConfiguration.NumberTrialsCheck.LowerLimit,
						config.Type2StudyConfiguration.NumberTrialsCheck.UpperLimit);

				case "Statistics.GageRR.Type2Study.NumberOfAppraisers":
					return new StatisticProperties(
						config.Type2StudyConfiguration.NumberAppraisersCheck.Active,
						Math.Max(config.Type2StudyConfiguration.NumberAppraisersCheck.LowerLimit, config.Type2StudyConfiguration.NumberAppraisersCheck.UpperLimit),
						CalculateStatusColor(config.Type2StudyConfiguration.NumberAppraisersCheck.CalculateStatus(value)),
						config.Type2StudyConfiguration.NumberAppraisersCheck.LowerLimit,
						config.Type2StudyConfiguration.NumberAppraisersCheck.UpperLimit);

				case "Statistics.GageRR.Type2Study.NDC":
					// The NDC scale is the capability limit plus 2 or the value itself, whichever
					// is larger, so the value never exceeds the scale. Convert.ToInt32 rounds the
					// value to the nearest integer before the status check, with halves going to
					// the even neighbour. Only a lower marker is drawn. Example: a limit of 5 and
					// a value of 9.4 give a scale of 9.4 and a status computed from 9.
					return new StatisticProperties(
						config.Type2StudyConfiguration.NDCCheck.Active,
						Math.Max(config.Type2StudyConfiguration.NDCCheck.CapabilityLimit + 2, value),
						CalculateStatusColor(config.Type2StudyConfiguration.NDCCheck.CalculateStatus(false, Convert.ToInt32(value))),
						config.Type2StudyConfiguration.NDCCheck.CapabilityLimit,
						null);


				/* Type 3 study */

				case "Statistics.GageRR.Type3Study.RR_P":
					return new StatisticProperties(
						config.Type3StudyConfiguration.RRCheck.Active,
						1,
						CalculateStatusColor(config.Type3StudyConfiguration.RRCheck.CalculateStatus(true, value)),
						config.Type3StudyConfiguration.RRCheck.PartlyCapabilityLimit,
						config.Type3StudyConfiguration.RRCheck.CapabilityLimit);

				case "Statistics.GageRR.Type3Study.EV_P":
					return new StatisticProperties(
						config.Type3StudyConfiguration.EVCheck.Active,
						1,
						CalculateStatusColor(config.Type3StudyConfiguration.EVCheck.CalculateStatus(true, value)),
						config.Type3StudyConfiguration.EVCheck.PartlyCapabilityLimit,
						config.Type3StudyConfiguration.EVCheck.CapabilityLimit);

				case "Statistics.GageRR.Type3Study.NumberOfParts":
					return new StatisticProperties(
						config.Type3StudyConfiguration.NumberPartsCheck.Active,
						Math.Max(config.Type3StudyConfiguration.NumberPartsCheck.LowerLimit, config.Type3StudyConfiguration.NumberPartsCheck.UpperLimit),
						CalculateStatusColor(config.Type3StudyConfiguration.NumberPartsCheck.CalculateStatus(value)),
						config.Type3StudyConfiguration.NumberPartsCheck.LowerLimit,
						config.Type3StudyConfiguration.NumberPartsCheck.UpperLimit);

				case "Statistics.GageRR.Type3Study.NumberOfTrials":
					return new StatisticProperties(
						config.Type3StudyConfiguration.NumberTrialsCheck.Active,
						Math.Max(config.Type3StudyConfiguration.NumberTrialsCheck.LowerLimit, config.Type3StudyConfiguration.NumberTrialsCheck.UpperLimit),
						CalculateStatusColor(config.Type3StudyConfiguration.NumberTrialsCheck.CalculateStatus(value)),
						config.Type3StudyConfiguration.NumberTrialsCheck.LowerLimit,
						config.Type3StudyConfiguration.NumberTrialsCheck.UpperLimit);

				case "Statistics.GageRR.Type3Study.NDC":
					return new StatisticProperties(
						config.Type3StudyConfiguration.NDCCheck.Active,
						Math.Max(config.Type3StudyConfiguration.NDCCheck.CapabilityLimit + 2, value),
						CalculateStatusColor(config.Type3StudyConfiguration.NDCCheck.CalculateStatus(false, Convert.ToInt32(value))),
						config.Type3StudyConfiguration.NDCCheck.CapabilityLimit,
						null);

				// Type 3 lists no AV_P or NumberOfAppraisers case, so those names also end up here
				// and draw nothing.
				default:
					return StatisticProperties.Inactive;
			}
		}


		/// <summary>
		/// Maps a check result to the shared icon colours. Any other GageStudyResult value gives a
		/// transparent bar.
		/// </summary>
		private static Color CalculateStatusColor(GageStudyResult value)
		{
			switch (value)
			{
				case GageStudyResult.Capable:
					return CommonColors.IconsGreenColor;

				case GageStudyResult.PartlyCapable:
					return CommonColors.IconsYellowColor;

				case GageStudyResult.NotCapable:
					return CommonColors.IconsRedColor;

				default:
					return Colors.Transparent;
			}
		}
	}
}
