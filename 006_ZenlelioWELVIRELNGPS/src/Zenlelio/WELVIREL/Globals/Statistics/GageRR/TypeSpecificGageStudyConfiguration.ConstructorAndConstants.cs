using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
   public abstract partial class TypeSpecificGageStudyConfiguration
   {
      protected TypeSpecificGageStudyConfiguration()
      {
      }

#if DUPLICATE_MEMBERS // declared in TypeSpecificGageStudyConfiguration.cs, which is built
      public abstract Common.Tolerance GetReferenceRange(IInspectionPlanEntity ch);
      public abstract double? GetReferenceLength(IInspectionPlanEntity ch);
      public abstract void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText, out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText);
#endif

      /// <summary>
      /// Inspection plan attribute keys; 2201 is read as the process variation value for the
      /// reference figure.
      /// </summary>
#if DUPLICATE_MEMBERS // the settable keys of TypeSpecificGageStudyConfiguration.cs are built
      public const int CalibrationMasterAttributeKey = 2073;
      public const int ProcessVariationAttributeKey = 2201;
#endif
      public const int GageResolutionAttributeKey = 2404;
   }
}
