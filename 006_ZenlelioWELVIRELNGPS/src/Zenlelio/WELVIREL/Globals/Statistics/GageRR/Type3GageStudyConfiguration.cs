/*
 * Holds the user settings of a type 3 study: the calculation method, the reference figure, the
 * process variation factor and five acceptance checks with their limits. From these it derives the
 * reference length and the ±10% reference range for a characteristic. Serialize writes one element
 * per setting and Deserialize reads them back by element name.
 */
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
   public sealed class Type3GageStudyConfiguration : TypeSpecificGageStudyConfiguration, ISerializable
   {
      /// <summary>
      /// Defaults are the average-and-range method, the tolerance as reference and a factor of 6,
      /// with only the R&amp;R check active, using limits 0.3 and 0.2.
      /// </summary>
      public Type3GageStudyConfiguration()
      {
         CalculationMethod = CalculationMethod.ARM;
         ReferenceFigure = ReferenceFigure.Tolerance;
         ProcessVariationFactor = 6.0;
         NumberTrialsCheck = new SimpleRangeCheck(active: false, 2, 5);
         NumberPartsCheck = new SimpleRangeCheck(active: false, 20, 30);
         RRCheck = new CapabilityRangeCheck(active: true, 0.3, 0.2);
         EVCheck = new CapabilityRangeCheck(active: false, 0.15, 0.15);
         NDCCheck = new IntegerCapabilityCheck(active: false, 5);
      }

      public CalculationMethod CalculationMethod { get; set; }
      public ReferenceFigure ReferenceFigure { get; set; }
      public double ProcessVariationFactor { get; set; }
      /// <summary>
      /// The check objects are get-only and created in the constructor, so deserialization fills
      /// the existing instances.
      /// </summary>
      public SimpleRangeCheck NumberTrialsCheck { get; }
      public SimpleRangeCheck NumberPartsCheck { get; }
      public CapabilityRangeCheck RRCheck { get; }
      public CapabilityRangeCheck EVCheck { get; }
      public IntegerCapabilityCheck NDCCheck { get; }

      /// <summary>
      /// The range is ±10% of the reference length; for example, a length of 0.4 gives (−0.04,
      /// +0.04). With no characteristic or no length, the range is unbounded.
      /// </summary>
      public override Common.Tolerance GetReferenceRange([CanBeNull] IInspectionPlanEntity ch)
      {
         if (ch == null)
            return Common.Tolerance.Unbounded;

         double? referenceLength = GetReferenceLength(ch);
         if (referenceLength != null)
         {
            var n = -0.1;

            double? lowerTolerance = referenceLength * n;
            n = 0.1;
            double? upperTolerance = referenceLength * n;

            return new Common.Tolerance(lowerTolerance, upperTolerance);
         }

         return Common.Tolerance.Unbounded;
      }

      /// <summary>
      /// The reference length depends on the reference figure. Tolerance uses the tolerance width
      /// when it is positive. ProcessVariation multiplies the number stored under
      /// ProcessVariationAttributeKey by ProcessVariationFactor, for example 6 × 0.05 = 0.3. Any
      /// other figure, or missing data, gives null.
      /// </summary>
      public override double? GetReferenceLength([CanBeNull] IInspectionPlanEntity ch)
      {
         if (ch == null)
            return null;

         Common.Tolerance tol = ch.GetTolerances();
         if (ReferenceFigure == ReferenceFigure.Tolerance)
         {
            // The comparison yields a nullable bool, so a null length counts as not positive.
            if (tol.Length > 0 == true)
               return tol.Length;
         }

         if (ReferenceFigure == ReferenceFigure.ProcessVariation)
         {
            double? val = ch.GetNumber(ProcessVariationAttributeKey);
            if (val != null)
               return ProcessVariationFactor * val.Value;
         }

         return null;
      }

      /// <summary>
      /// The texts match the ±10% range produced by GetReferenceRange.
      /// </summary>
      public override void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText, out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText)
      {
         overallReferenceDescriptionText = $"{ResourceHelper.Get<Type3GageStudyConfiguration>("Average")} ± 10% {ResourceHelper.Get<Type3GageStudyConfiguration>("ToleranceWidth")} [x̅ ± 10% RF]";
         upperReferenceDescriptionText = "x̅ + 10% RF";
         lowerReferenceDescriptionText = "x̅ - 10% RF";
      }

      /// <summary>
      /// Element names must equal the case labels in Deserialize; each check is written inside its
      /// own nested node.
      /// </summary>
      public void Serialize(IWritableNode node)
      {
         node.WriteEnumElement("CalculationMethod", CalculationMethod);
         node.WriteEnumElement("ReferenceFigure", ReferenceFigure);
         node.WriteDoubleElement("ProcessVariationFactor", ProcessVariationFactor);
         node.PushNode("CheckNumberTrials"); NumberTrialsCheck.Serialize(node); node.PopNode();
         node.PushNode("CheckNumberParts"); NumberPartsCheck.Serialize(node); node.PopNode();
         node.PushNode("RRCheck"); RRCheck.Serialize(node); node.PopNode();
         node.PushNode("EVCheck"); EVCheck.Serialize(node); node.PopNode();
         node.PushNode("NDCCheck"); NDCCheck.Serialize(node); node.PopNode();
      }

      /// <summary>
      /// Each known element name sets one setting; an unknown name returns false so the caller can
      /// deal with that element.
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
            case "NDCCheck":
               node.Deserialize(NDCCheck);
               return true;
            default:
               return false;
         }
      }
   }
}
