namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    /// <summary>
    /// Anchor type for audit resources; its private constructor prevents instances.
    /// </summary>
    public class AuditResources
    {
        private AuditResources() { }
    }
}
