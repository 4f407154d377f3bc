/*
 * Gives static, typed access to the localized strings of the outlier report view. One
 * ResourceManager is created on first use for the resource set named after the view. Each string
 * property looks up its own key through that manager, using the culture held in Culture.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Views {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AuditGradesOutlierReportView_xaml {
        
        /// <summary>
        /// It is created on the first read of ResourceManager and reused afterwards, with no
        /// locking.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// It stays null until Culture is set, and with null ResourceManager looks strings up in
        /// the current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AuditGradesOutlierReportView_xaml() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource's name, or ResourceManager
                    // throws MissingManifestResourceException on the first lookup.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zenlelio.WELVIREL.NGPS.Element.Audit.Views.AuditGradesOutlierReportView.xaml", typeof(AuditGradesOutlierReportView_xaml).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                // Setting Culture affects every later lookup from all of the string properties.
                resourceCulture = value;
            }
        }
        
        internal static string CreateReport {
            get {
                // GetString returns null when the resource set has no entry for the key.
                return ResourceManager.GetString("CreateReport", resourceCulture);
            }
        }
        
        internal static string OneReportPerMeasurement {
            get {
                return ResourceManager.GetString("OneReportPerMeasurement", resourceCulture);
            }
        }
        
        internal static string RemovePagesWithoutOutliers {
            get {
                return ResourceManager.GetString("RemovePagesWithoutOutliers", resourceCulture);
            }
        }
        
        internal static string SourceReport {
            get {
                return ResourceManager.GetString("SourceReport", resourceCulture);
            }
        }
        
        internal static string TargetReport {
            get {
                return ResourceManager.GetString("TargetReport", resourceCulture);
            }
        }
    }
}
