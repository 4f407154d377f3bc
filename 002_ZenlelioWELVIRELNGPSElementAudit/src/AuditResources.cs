/*
 * Each static property returns a localized audit text by calling ResourceHelper.Get with this
 * class as the type argument and the property's own name as the key. Nothing is stored, so every
 * read of a property performs a new lookup.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    /// <summary>
    /// The keys come from nameof, so renaming a property also renames the key it asks for. The
    /// matching resource entry must then be renamed as well, or the lookup falls back as the
    /// comment below describes.
    /// </summary>
    public class AuditResources
    {
        /// <summary>
        /// The private constructor stops instances from being made. The class serves only as the
        /// type argument for ResourceHelper and as a holder of static properties.
        /// </summary>
        private AuditResources() { }

        // The texts of the keys that the audit elements name; each is looked up in the audit
        // resources, the key itself where there is none.
        public static string Actual => ResourceHelper.Get<AuditResources>(nameof(Actual));

        public static string AuditFunction => ResourceHelper.Get<AuditResources>(nameof(AuditFunction));

        public static string AuditFunctions => ResourceHelper.Get<AuditResources>(nameof(AuditFunctions));

        public static string AuditsPerBundle => ResourceHelper.Get<AuditResources>(nameof(AuditsPerBundle));

        public static string BuildPhase => ResourceHelper.Get<AuditResources>(nameof(BuildPhase));

        public static string Bundle => ResourceHelper.Get<AuditResources>(nameof(Bundle));

        public static string ContractNumber => ResourceHelper.Get<AuditResources>(nameof(ContractNumber));

        public static string DetailsLinkText => ResourceHelper.Get<AuditResources>(nameof(DetailsLinkText));

        public static string DetailsLinkTooltipText => ResourceHelper.Get<AuditResources>(nameof(DetailsLinkTooltipText));

        public static string Footnotes => ResourceHelper.Get<AuditResources>(nameof(Footnotes));

        public static string FunctionGroup => ResourceHelper.Get<AuditResources>(nameof(FunctionGroup));

        public static string GreenArea => ResourceHelper.Get<AuditResources>(nameof(GreenArea));

        public static string KW => ResourceHelper.Get<AuditResources>(nameof(KW));

        public static string Missing => ResourceHelper.Get<AuditResources>(nameof(Missing));

        public static string NumberOfBuildPhases => ResourceHelper.Get<AuditResources>(nameof(NumberOfBuildPhases));

        public static string OutOfTolerance => ResourceHelper.Get<AuditResources>(nameof(OutOfTolerance));

        public static string OutlierFactor => ResourceHelper.Get<AuditResources>(nameof(OutlierFactor));

        public static string Part => ResourceHelper.Get<AuditResources>(nameof(Part));

        public static string Parts => ResourceHelper.Get<AuditResources>(nameof(Parts));

        public static string QZ => ResourceHelper.Get<AuditResources>(nameof(QZ));

        public static string RedArea => ResourceHelper.Get<AuditResources>(nameof(RedArea));

        public static string SeeDetailsLinkText => ResourceHelper.Get<AuditResources>(nameof(SeeDetailsLinkText));

        public static string TargetValue => ResourceHelper.Get<AuditResources>(nameof(TargetValue));

        public static string TargetValueCurve => ResourceHelper.Get<AuditResources>(nameof(TargetValueCurve));

        public static string VirtualBundlePart => ResourceHelper.Get<AuditResources>(nameof(VirtualBundlePart));

        public static string YellowArea => ResourceHelper.Get<AuditResources>(nameof(YellowArea));
    }
}
