using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
  /// <summary>
  /// Data that will be accessible in the tooltip hyperlink definition expression.
  /// </summary>
  public class AuditTooltipHyperlinkData
  {
    /// <summary>
    /// Arguments are stored as given, with no null checks, so any of them may be null. The arrays
    /// are kept by reference, not copied, so a caller changing their elements later changes what
    /// the expression sees.
    /// </summary>
    public AuditTooltipHyperlinkData(string[] functions, AuditBundleData[] auditBundles, PathInformation part, object extendedData)
    {
      ExtendedData = extendedData;
      Functions = functions;
      AuditBundles = auditBundles;
      Part = part;
    }

    /// <summary>
    /// Gets the extended data
    /// </summary>
    public object ExtendedData { get; }

    /// <summary>
    /// Returns the functions clicked by the user on which the report was built.
    /// </summary>
    public string[] Functions { get; }

    /// <summary>
    /// Gets the current audit bundles.
    /// </summary>
    public AuditBundleData[] AuditBundles { get; }

    /// <summary>
    /// Gets the part of the analysis tree where the tooltip is located.
    /// </summary>
    public PathInformation Part { get; }
  }
}
