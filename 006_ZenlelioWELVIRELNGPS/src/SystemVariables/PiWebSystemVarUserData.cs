/*
 * Carries the report context that system variables are evaluated in: an element, page, report,
 * report attributes, page information or measurement data. Each constructor takes one object of
 * that chain and fills in what can be reached from it. Element reaches Page, then its
 * AdditionalPageInformation, Report and ReportAttributes. Page reaches its information, report and
 * attributes, and Report reaches its attributes. The other constructors fill in only the object
 * they are given, so the remaining properties stay null.
 */
using JetBrains.Annotations;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    /// <summary>
    /// An instance of this class should be passed as systemvariable user data to SystemExpressionEngine()
    /// </summary>
	public class PiWebSystemVarUserData
    {
        #region Constructors

        public PiWebSystemVarUserData([NotNull] Element.Element element)
        {
            Element = element;
            // The null-conditional chain leaves the later properties null if any link is missing,
            // instead of throwing.
            Page = Element?.Page;
            AdditionalPageInformation = Page?.AdditionalPageInformation;
            Report = Page?.Report;
            ReportAttributes = Report?.Attributes;
        }

        public PiWebSystemVarUserData([NotNull] Page page)
        {
            Page = page;
            AdditionalPageInformation = page?.AdditionalPageInformation;
            Report = page?.Report;
            ReportAttributes = Report?.Attributes;
        }

        public PiWebSystemVarUserData([NotNull] Report report)
        {
            Report = report;
            ReportAttributes = report?.Attributes;
        }

        public PiWebSystemVarUserData([NotNull] ReportAttributes attributes)
        {
            ReportAttributes = attributes;
        }

        public PiWebSystemVarUserData([NotNull] AdditionalPageInformation pageInformation)
        {
            AdditionalPageInformation = pageInformation;
        }

        public PiWebSystemVarUserData([NotNull] MeasurementDataUserData measurementDataUserData)
        {
            MeasurementDataUserData = measurementDataUserData;
        }

        #endregion

        #region Properties

        public Element.Element Element { get; protected set; }
        public Page Page { get; protected set; }
        public Report Report { get; protected set; }
        public ReportAttributes ReportAttributes { get; protected set; }
        public AdditionalPageInformation AdditionalPageInformation { get; protected set; }
        public MeasurementDataUserData MeasurementDataUserData { get; protected set; }

        #endregion

        #region Methods

        private SystemVarDataProviderDefinition _ProviderDefinition;

        /// <summary>
        /// Returns the SystemVarDataProvider based on the context information stored in this UserData object.
        /// </summary>
        /// <returns>SystemVarDataProvider</returns>
        public virtual SystemVarDataProviderDefinition GetSystemVarDataProvider()
        {
	        // Without an Element there is no provider. Otherwise the element definition is built
	        // on the first call and the same instance is returned afterwards.
	        return Element == null ? null : _ProviderDefinition ?? (_ProviderDefinition = new ElementSystemVarDataProvider.ElementSystemVarDataProviderDefinition(Element));
        }

        #endregion
    }
}
