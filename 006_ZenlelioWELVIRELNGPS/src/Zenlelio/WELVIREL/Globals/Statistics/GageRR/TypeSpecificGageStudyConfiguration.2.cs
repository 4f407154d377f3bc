using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
   public abstract class TypeSpecificGageStudyConfiguration
   {
      protected TypeSpecificGageStudyConfiguration()
      {
      }

      public abstract Common.Tolerance GetReferenceRange(IInspectionPlanEntity ch);
      public abstract double? GetReferenceLength(IInspectionPlanEntity ch);
      public abstract void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText, out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText);

      /// <summary>
      /// Inspection plan attribute keys; 2201 is read as the process variation value for the
      /// reference figure.
      /// </summary>
      public const int CalibrationMasterAttributeKey = 2073;
      public const int ProcessVariationAttributeKey = 2201;
      public const int GageResolutionAttributeKey = 2404;
   }
}
