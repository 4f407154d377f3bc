/*
 * Holds the settings of a type-2 gage study and turns an inspection-plan characteristic into a
 * reference length and range. GetReferenceLength picks the tolerance width or a scaled process
 * variation, depending on ReferenceFigure, and GetReferenceRange uses it. Serialize and
 * Deserialize must use the same element names; Deserialize fills the check objects in place, since
 * they are created once in the constructor and cannot be replaced.
 */
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	public sealed class Type2GageStudyConfiguration : TypeSpecificGageStudyConfiguration, ISerializable
	{
		/// <summary>
		/// Of the seven checks, only the R&amp;R check starts active. A stored configuration that
		/// lacks an element keeps these defaults, because Deserialize only overwrites what it
		/// finds.
		/// </summary>
		public Type2GageStudyConfiguration()
		{
			this.CalculationMethod = CalculationMethod.ARM;
			this.ReferenceFigure = ReferenceFigure.Tolerance;

			ProcessVariationFactor = 6.0;

			NumberAppraisersCheck = new SimpleRangeCheck(false, 3, 5);
			NumberTrialsCheck = new SimpleRangeCheck(false, 2, 5);
			NumberPartsCheck = new SimpleRangeCheck(false, 5, 20);
			RRCheck = new CapabilityRangeCheck(true, 0.3, 0.2);
			EVCheck = new CapabilityRangeCheck(false, 0.15, 0.15);
			AVCheck = new CapabilityRangeCheck(false, 0.15, 0.15);
			NDCCheck = new IntegerCapabilityCheck(false, 5);
		}

		public CalculationMethod CalculationMethod { get; set; }

		public ReferenceFigure ReferenceFigure { get; set; }

		public double ProcessVariationFactor { get; set; }

		public SimpleRangeCheck NumberAppraisersCheck { get; }

		public SimpleRangeCheck NumberTrialsCheck { get; }

		public SimpleRangeCheck NumberPartsCheck { get; }

		public CapabilityRangeCheck RRCheck { get; }

		public CapabilityRangeCheck EVCheck { get; }

		public CapabilityRangeCheck AVCheck { get; }

		public IntegerCapabilityCheck NDCCheck { get; }

		/// <summary>
		/// Returns ±10% of the reference length as offsets around zero, which the description texts
		/// present relative to the average. Example: a tolerance width of 0.4 gives the range -0.04
		/// to 0.04; with no reference length the range is unbounded.
		/// </summary>
		public override Tolerance GetReferenceRange(IInspectionPlanEntity ch)
		{

			if (ch == null)
			{
				return Tolerance.Unbounded;
			}

			var referenceLength = GetReferenceLength(ch);
			if (referenceLength != null)
			{
				var lowerReference = -0.1 * referenceLength;
				var upperReference = 0.1 * referenceLength;

				return new Tolerance(lowerReference, upperReference);
			}

			return Tolerance.Unbounded;
		}

		public override double? GetReferenceLength(IInspectionPlanEntity ch)
		{
			if (ch == null)
			{
				return null;
			}

			// The tolerances are read here in both modes, even though only Tolerance mode uses
			// them.
			var characteristicTolerances = ch.GetTolerances();

			if (ReferenceFigure == ReferenceFigure.Tolerance)
			{
				// A zero-width tolerance falls through the ProcessVariation test and ends up
				// returning null.
				if (characteristicTolerances.Length > 0)
				{
					return characteristicTolerances.Length;
				}
			}

			if (ReferenceFigure == ReferenceFigure.ProcessVariation)
			{
				double? processVariation = ch.GetNumber(ProcessVariationAttributeKey);
				if (processVariation != null)
				{
					// With the default factor of 6.0, a stored process variation of 0.02 gives a
					// reference length of 0.12.
					return ProcessVariationFactor * processVariation.Value;
				}
			}
			return null;
		}

		public override void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText,
			out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText)
		{
			overallReferenceDescriptionText = string.Format("{0} ± 10% {1} [x̅ ± 10% RF]",
				ResourceHelper.Get<Type2GageStudyConfiguration>("Average"),
				ResourceHelper.Get<Type2GageStudyConfiguration>("ToleranceWidth"));
			upperReferenceDescriptionText = "x̅ + 10% RF";
			lowerReferenceDescriptionText = "x̅ - 10% RF";
		}

		public void Serialize(IWritableNode node)
		{
			node.WriteEnumElement("CalculationMethod", CalculationMethod);
			node.WriteEnumElement("ReferenceFigure", ReferenceFigure);
			node.WriteDoubleElement("ProcessVariationFactor", ProcessVariationFactor);
			// Each check is written inside its own child node, and the node is popped afterwards
			// so the next sibling lands at the same level; these names must match the cases in
			// Deserialize.
			node.PushNode("CheckNumberAppraisers");
			NumberAppraisersCheck.Serialize(node);
			node.PopNode();
			node.PushNode("CheckNumberTrials");
			NumberTrialsCheck.Serialize(node);
			node.PopNode();
			node.PushNode("CheckNumberParts");
			NumberPartsCheck.Serialize(node);
			node.PopNode();
			node.PushNode("RRCheck");
			RRCheck.Serialize(node);
			node.PopNode();
			node.PushNode("EVCheck");
			EVCheck.Serialize(node);
			node.PopNode();
			node.PushNode("AVCheck");
			AVCheck.Serialize(node);
			node.PopNode();
			node.PushNode("NDCCheck");
			NDCCheck.Serialize(node);
			node.PopNode();
		}

		/// <summary>
		/// Handles one element per call and returns false for a name it does not know, so the
		/// caller can deal with it.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "CalculationMethod":
					CalculationMethod = node.ReadEnumElement<CalculationMethod>();
					return true;
				case "ReferenceFigure":
					ReferenceFigure = node.ReadEnumElement<ReferenceFigure>();
					return true;
				case "ProcessVariationFactor":
					ProcessVariationFactor = node.ReadDoubleElement();
					return true;
				case "CheckNumberAppraisers":
					// The check objects are read-only properties, so their contents are
					// deserialized into the existing instances.
					node.Deserialize(NumberAppraisersCheck);
					return true;
				case "CheckNumberTrials":
					node.Deserialize(NumberTrialsCheck);
					return true;
				case "CheckNumberParts":
					node.Deserialize(NumberPartsCheck);
					return true;
				case "RRCheck":
					node.Deserialize(RRCheck);
					return true;
				case "EVCheck":
					node.Deserialize(EVCheck);
					return true;
				case "AVCheck":
					node.Deserialize(AVCheck);
					return true;
				case "NDCCheck":
					node.Deserialize(NDCCheck);
					return true;
				default:
					return false;
			}
		}
	}
}
