using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.LicensingClient.Core;
using Zenlelio.WELVIREL.PiWeb.LicensingClient.Core.Licenses;

namespace Zenlelio.WELVIREL.Globals.Features
{
    /// <summary>
    /// Class to enable and disable PiWeb features under certain conditions.
    /// </summary>
    public static class PiWebFeatureSwitch
    {
        /// <summary>
        /// Gets the PiWeb Commit version.
        /// </summary>
        /// <param name="assembly">The assembly to get the version from.</param>
        /// <returns>Commit portion of the FileVersion</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="assembly"/> is null.</exception>
        public static string GetCommitOfProductVersion(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            var commit = (string)null;
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion.Split('-');
            if (version.Length >= 3)
                commit = version[2];

            return commit;
        }

        static PiWebFeatureSwitch()
        {
            AddRestrictedPlot("Zenlelio.WELVIREL.NGPS.Element.ScriptedPlot.CustomPlotElement, Report.Elements.ScriptedPlot", PiWebVersion.SbsOrEnterpriseOnly);
            AddRestrictedPlot("Zenlelio.WELVIREL.NGPS.Element.TableOfDirectoryContentElement, Report.Elements", PiWebVersion.SbsOrEnterpriseOnly);
            AddRestrictedPlot("Zenlelio.WELVIREL.NGPS.Element.SectionalDrawing.SectionalDrawingElement, Report.Elements", PiWebVersion.SbsOrEnterpriseOnly);
            AddRestrictedPlot("Zenlelio.WELVIREL.NGPS.Element.KpiPlot.KpiPlotElement, Report.Elements.KpiPlot", PiWebVersion.SbsOrEnterpriseOnly);
            AddRestrictedPlot("Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage.InteractiveSelritraImageElement, Report.Elements.Interactive", PiWebVersion.CmmPlusOnly);

        }

        /// <summary>
        /// Checks if version is Beta version
        /// </summary>
        public static bool IsBetaVersion
        {
            get
            {
                var versionInfo = typeof(PiWebFeatureSwitch).Assembly.GetName().Version;
                if (!string.IsNullOrWhiteSpace(GetCommitOfProductVersion(typeof(PiWebFeatureSwitch).Assembly)))
                    return true;

                if (IsDebug)
                    return true;

                if (versionInfo.Revision != 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets the debug state of the application.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// Gets the <see cref="ILicense"/>
        /// </summary>
        public static ILicense License { get; private set; } = new NoOptionsLicenseBuilder() { Licensee = "", LicenseSource = "Default" }.ToLicence();

        /// <summary>
        /// Gets a flag indicating if it is Cmm or Reporter
        /// </summary>
        public static bool IsCmm { get; private set; } = false;

        /// <summary>
        /// Specifies the level of PiWeb.
        /// </summary>
        private enum PiWebVersion
        {
            CmmPlusOnly,
            SbsOrEnterpriseOnly
        }

        private static readonly Dictionary<Type, PiWebVersion> RestrictedPlots = new Dictionary<Type, PiWebVersion>();
        private static readonly Type SyncMeasurementHyperRefActionType = Type.GetType("Zenlelio.WELVIREL.Cmm.Synchronization.HyperRef.Action.SyncMeasurementHyperRefAction, Cmm");

        /// <summary>
        /// Checks if Cmm has a valid <see cref="ILicense"/>
        /// </summary>
        public static bool IsValidCmm() 
        {
            if (IsCmm) {
                return License.QueryLicenseOption(LicensingOption.WELVIREL_PiWeb_Reporting.ToString());
            }
            return false;
        }


        /// <summary>
        /// Checks if Cmm has a license option which allows the extended features.
        /// </summary>
        public static bool IsValidCmmPlus() 
        {
            if (IsCmm) {
                return License.QueryLicenseOption(LicensingOption.WELVIREL_PiWeb_ReportingPlus.ToString());
            }
            return false;
        }

        /// <summary>
        /// Checks if PiWeb is licensed with ServerEnterpise.
        /// </summary>
        public static bool IsValidServerEnterprise()
        {
            return License.QueryLicenseOption(LicensingOption.WELVIREL_PiWeb_ServerEnterprise.ToString());
        }

        /// <summary>
        /// Checks if Evlelix is licensed.
        /// </summary>
        public static bool AllowEvlelixAuditNoten()
        {
            return License.QueryLicenseOption(LicensingOption.WELVIREL_PiWeb_EvlelixAuditnoten.ToString());
        }

        /// <summary>
        /// Checks if Reporter has a valid <see cref="ILicense"/>
        /// </summary>
        public static bool IsValidReporter() 
        {
            return License.QueryLicenseOption(LicensingOption.WELVIREL_PiWeb_Reporter2.ToString());
        }

        /// <summary>
        /// Sets the <see cref="ILicense"/> and a flag which indicates if the application is Cmm or Reporter.
        /// </summary>
        /// <param name="license">The <see cref="ILicense"/> to use.</param>
        /// <param name="isCmm">Flag indicating if it is Cmm or Reporter.</param>
        public static void Setup(ILicense license, bool isCmm)
        {
            License = license ?? new NoOptionsLicenseBuilder() { Licensee = "" }.ToLicence();
            IsCmm = isCmm;
        }

        /// <summary>
        /// Determines if the configuration is possible.
        /// </summary>
        /// <param name="t">Type of plot to check.</param>
        /// <returns>True if valid, else false.</returns>
        public static bool IsLicensed(Type t) 
        {
            if (IsValidCmm())
            {
                var category = I18NCategoryAttribute.GetInvariantCategory(t);
                if (category == "Audit")
                    return false;

                if (category == "Statistics")
                {
                    if (!IsValidCmmPlus()) 
                    {
                        return false;
                    }
                }

                PiWebVersion version;
                if (RestrictedPlots.TryGetValue(t, out version))
                {
                    if (version == PiWebVersion.CmmPlusOnly && !IsValidCmmPlus())
                    {
                        return false;
                    }

                    if (version == PiWebVersion.SbsOrEnterpriseOnly)
                    {
                        return false;
                    }
                }
            }
            else 
            {
                //Report Synchronization only Cmm (We can't remove it because its inherited)
                if (t == SyncMeasurementHyperRefActionType) 
                {
                    return false;
                }
            }
            return true;
        }

        // Registers the plot only if its type can be resolved.
        private static void AddRestrictedPlot(string plotTye, PiWebVersion version)
        {
            if (Type.GetType(plotTye) is Type type)
                RestrictedPlots.Add(type, version);
        }
    }
}
