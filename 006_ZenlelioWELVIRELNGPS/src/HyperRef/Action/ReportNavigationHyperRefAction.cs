/*
 * Defines a hyperlink action that opens a report page. When run, it evaluates its report path
 * expression against the owner element and builds navigation data from that element and from this
 * action's own settings. It then sends the result as a message through the execution context's
 * messenger. The settings are stored through Serialize and Deserialize, and Deserialize also maps
 * older element names and values onto the current ones. Equality and hashing cover the settings,
 * comparing page filters case-insensitively, and ToString gives a readable summary of the target
 * and the chosen options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
    [I18NDescription("Name", typeof(ReportNavigationHyperRefAction))]
    [HyperRefConfigurationEditor(typeof(ReportNavigationHyperRefActionViewModel), typeof(ReportNavigationHyperRefActionEditor))]
    public sealed class ReportNavigationHyperRefAction : HyperRefAction, IReportNavigationDataProvider, IEquatable<ReportNavigationHyperRefAction>
    {
        #region fields

        /// <summary>
        /// Passed to the navigation data factory on every execution; the constructor rejects null,
        /// so ExecuteAsync never has to check it.
        /// </summary>
        private readonly IInstanceResolver _InstanceResolver;

        #endregion

        #region Constructor

        public ReportNavigationHyperRefAction(IInstanceResolver instanceResolver)
        {
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        #endregion

        #region properties

        /// <summary>
        /// Read from the same "Name" resource key that the I18NDescription attribute on the class
        /// uses.
        /// </summary>
        public override string Description => ResourceHelper.Get<ReportNavigationHyperRefAction>("Name");

        /// <summary>
        /// Gets or sets a value indicating whether the database binding from the source element should be applied. (Default = false)
        /// </summary>
        public bool ApplyDatabindingFromSourceElement { get; set; }

        /// <summary>
        /// ToString reports search criteria as applied for any value other than None, and Serialize
        /// writes Favorite only when this is Msel.
        /// </summary>
        public ApplySearchCriteriaMode ApplySearchCriteriaMode { get; set; }

        /// <summary>
        /// Persisted only while the mode is Msel and the value is not null, so a favorite set under
        /// another mode is not written out.
        /// </summary>
        public SearchCriteriaFavorite Favorite { get; set; }

        /// <summary>
        /// Displayed one-based by ToString, so an index of 0 is shown as page 1.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// This flag and the three that follow start as true, so stored data that lacks their
        /// elements leaves them true after Deserialize.
        /// </summary>
        public bool UseMultiType { get; set; } = true;

        public bool UseDataNames { get; set; } = true;

        public bool UseInspectionPlanFilter { get; set; } = true;

        public bool UseAdvancedFilter { get; set; } = true;

        /// <summary>
        /// Holds an expression rather than a literal path; it is evaluated against the owner
        /// element in ExecuteAsync and ToString, and UpdateExpressions rewrites it for newer
        /// versions.
        /// </summary>
        public string ReportPath { get; set; }

        public bool NewMonitorInstance { get; set; }

        /// <summary>
        /// Each filter array is stored as a single string through PageFilterSettings; a null array
        /// hashes to 0.
        /// </summary>
        public string[] PageFilterGroups { get; set; }

        public string[] PageFilterNames { get; set; }

        public string[] PageFilterKeywords { get; set; }

        #endregion

        #region functions

        /// <summary>
        /// Does all its work synchronously and returns a completed task; a failure is logged and
        /// rethrown wrapped, with the original kept as the inner exception.
        /// </summary>
        public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
        {
            // Evaluated outside the try block, so an error here is not logged or wrapped by this
            // method.
            var reportPath = EvaluateVariableExpression(context.OwnerElement, ReportPath);
            try
            {
                // Passes this instance as the data provider, so the navigation data is built from
                // this action's filter and search settings.
                var data = ReportNavigationData.CreateReportNavigationDataFromOwnerElement(context.OwnerElement, _InstanceResolver, this);
                context.Messenger.Send(new ReportNavigationMessage(reportPath, PageIndex, data, NewMonitorInstance));
            }
            catch (Exception ex)
            {
                // The message combines the evaluated path with the innermost exception's message,
                // and the same text is used for the exception thrown next.
                Log.Error(ResourceHelper.Format<ReportNavigationHyperRefAction>("HyperRefError_Message", reportPath, ex.GetBaseException().Message), ex);
                throw new Exception(ResourceHelper.Format<ReportNavigationHyperRefAction>("HyperRefError_Message", reportPath, ex.GetBaseException().Message), ex);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Yields only ReportPath, the single expression this action holds and the same one
        /// UpdateExpressions rewrites.
        /// </summary>
        public override IEnumerable<string> GetExpressions()
        {
            yield return ReportPath;
        }

        protected override void UpdateExpressions(Version version)
        {
            // The base update runs first, and then the report path expression is converted to the
            // given version.
            base.UpdateExpressions(version);

            ReportPath = SystemVarConverter.UpdateExpression(ReportPath, version);
        }

        public override string ToString(Element.Element ownerElement)
        {
            var reportPath = EvaluateVariableExpression(ownerElement, ReportPath);

            var sb = new System.Text.StringBuilder();

            try
            {
                // GetFileNameWithoutExtension reduces a path such as "Reports/Line1.rep" to
                // "Line1"; an ArgumentException from an invalid path is caught below and the name
                // is left empty.
                sb.AppendLine(ResourceHelper.Format<ReportNavigationHyperRefAction>("NavigateToReport", Path.GetFileNameWithoutExtension(reportPath), PageIndex + 1));
            }
            catch (ArgumentException)
            {
                sb.AppendLine(ResourceHelper.Format<ReportNavigationHyperRefAction>("NavigateToReport", "", PageIndex + 1));
            }

            if (ApplySearchCriteriaMode != ApplySearchCriteriaMode.None)
            {
                sb.AppendLine(ResourceHelper.Get<ReportNavigationHyperRefAction>("ApplySearchCriterion"));
            }

            if (ApplyDatabindingFromSourceElement)
            {
                sb.AppendLine(ResourceHelper.Get<ReportNavigationHyperRefAction>("ApplyDataBinding"));
            }

            return sb.ToString();
        }

        #region Equitable

        /// <summary>
        /// Combines the settings with XOR and hashes the filters with the same case-insensitive
        /// comparer that Equals uses, so equal instances give equal hashes; Favorite is left out of
        /// the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return PageIndex.GetHashCode() ^
                   ApplyDatabindingFromSourceElement.GetHashCode() ^
                   ApplySearchCriteriaMode.GetHashCode() ^
                   NewMonitorInstance.GetHashCode() ^
                   (ReportPath != null ? ReportPath.GetHashCode() : 0) ^
                   GetFilterHashCode(PageFilterGroups) ^
                   GetFilterHashCode(PageFilterNames) ^
                   GetFilterHashCode(PageFilterKeywords) ^
                   UseMultiType.GetHashCode() ^
                   UseDataNames.GetHashCode() ^
                   UseInspectionPlanFilter.GetHashCode() ^
                   UseAdvancedFilter.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReportNavigationHyperRefAction);
        }

        /// <summary>
        /// Order-sensitive: for ["a","b"] the result is (0*31 + h("a"))*31 + h("b"). A null array,
        /// an empty array and null entries all contribute 0, and unchecked lets the arithmetic wrap
        /// instead of throwing.
        /// </summary>
        private static int GetFilterHashCode(string[] values)
        {
            var hash = 0;
            if (values == null)
                return hash;
            unchecked
            {
                foreach (var value in values)
                    hash = hash * 31 + (value != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(value) : 0);
            }
            return hash;
        }

        #endregion

        #region serialization

        /// <summary>
        /// The base settings are written first, then this action's settings as named child
        /// elements.
        /// </summary>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            node.WriteIntegerElement("PageIndex", PageIndex);
            node.WriteStringElement("ReportPath", ReportPath);
            node.WriteBooleanElement("ApplyDatabindingFromSourceElement", ApplyDatabindingFromSourceElement);

            node.WriteEnumElement("ApplySearchCriteriaMode", ApplySearchCriteriaMode);
            // The favorite goes into its own child node, and PopNode returns to the parent before
            // the remaining elements are written.
            if (ApplySearchCriteriaMode == ApplySearchCriteriaMode.Msel && Favorite != null)
            {
                node.PushNode(nameof(Favorite));
                Favorite.Serialize(node);
                node.PopNode();
            }

            node.WriteBooleanElement("NewMonitorInstance", NewMonitorInstance);

            // Each filter array is flattened to one string here, and Deserialize splits it back
            // with StringToFilter.
            node.WriteStringElement("PageFilterGroups", PageFilterSettings.FilterToString(PageFilterGroups));
            node.WriteStringElement("PageFilterNames", PageFilterSettings.FilterToString(PageFilterNames));
            node.WriteStringElement("PageFilterKeywords", PageFilterSettings.FilterToString(PageFilterKeywords));
            node.WriteBooleanElement("UseMultiType", UseMultiType);
            node.WriteBooleanElement("UseDataNames", UseDataNames);
            node.WriteBooleanElement("UseInspectionPlanFilter", UseInspectionPlanFilter);
            node.WriteBooleanElement("UseAdvancedFilter", UseAdvancedFilter);
        }

        /// <summary>
        /// Returns true when the current node was consumed and false for an unknown name; the base
        /// class gets the first chance to handle each node.
        /// </summary>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                // "PageNumber" is accepted as an older name and read into PageIndex without any
                // adjustment.
                case "PageNumber":
                case "PageIndex":
                    PageIndex = node.ReadIntegerElement();
                    return true;
                case "ReportPath":
                    ReportPath = node.ReadStringElement();
                    return true;
                case "ApplyDatabindingFromSourceElement":
                    ApplyDatabindingFromSourceElement = node.ReadBooleanElement();
                    return true;
                case "ApplySearchCriteriaMode":
                    // For data older than Version74, a stored value of "Report" becomes Page;
                    // every other case reads the value as the current enum.
                    if (node.Version < Version74 && node.ReadStringElement() == "Report")
                    {
                        ApplySearchCriteriaMode = ApplySearchCriteriaMode.Page;
                    }
                    else
                    {
                        ApplySearchCriteriaMode = node.ReadEnumElement<ApplySearchCriteriaMode>();
                    }
                    return true;
                case "Msel":
                case "Favorite":
                    // "Msel" is an older name for the same node; a new favorite replaces any
                    // existing one before it is read.
                    Favorite = new SearchCriteriaFavorite();
                    node.Deserialize(Favorite);
                    return true;
                case "NewMonitorInstance":
                    NewMonitorInstance = node.ReadBooleanElement();
                    return true;
                case "PageFilterGroups":
                    PageFilterGroups = PageFilterSettings.StringToFilter(node.ReadStringElement());
                    return true;
                case "PageFilterNames":
                    PageFilterNames = PageFilterSettings.StringToFilter(node.ReadStringElement());
                    return true;
                case "PageFilterKeywords":
                    PageFilterKeywords = PageFilterSettings.StringToFilter(node.ReadStringElement());
                    return true;
                case "UseMultiType":
                    UseMultiType = node.ReadBooleanElement();
                    return true;
                case "UseDataNames":
                    UseDataNames = node.ReadBooleanElement();
                    return true;
                case "UseInspectionPlanFilter":
                    UseInspectionPlanFilter = node.ReadBooleanElement();
                    return true;
                case "UseAdvancedFilter":
                    UseAdvancedFilter = node.ReadBooleanElement();
                    return true;
                // legacy
                case "ApplySearchCriteria":
                    // Only a true value changes the mode, to Element; false leaves whatever mode
                    // was already set.
                    if (node.ReadBooleanElement())
                    {
                        ApplySearchCriteriaMode = ApplySearchCriteriaMode.Element;
                    }
                    return true;
                case "ApplyFavorite":
                case "ApplyMselFile":
                    // Either older flag, when true, selects Msel; false leaves the mode unchanged.
                    if (node.ReadBooleanElement())
                    {
                        ApplySearchCriteriaMode = ApplySearchCriteriaMode.Msel;
                    }
                    return true;
                default:
                    // Tells the caller that this action did not recognise the node.
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns false for null. ReportPath is compared case-sensitively, while all three filter
        /// arrays are compared case-insensitively and in order; Favorite goes through the static
        /// Equals, which accepts nulls on either side.
        /// </summary>
        public bool Equals(ReportNavigationHyperRefAction other)
        {
            return other != null &&
                other.PageIndex == PageIndex &&
                other.ApplyDatabindingFromSourceElement == ApplyDatabindingFromSourceElement &&
                other.ApplySearchCriteriaMode == ApplySearchCriteriaMode &&
                Equals(other.Favorite, Favorite) &&
                other.NewMonitorInstance == NewMonitorInstance &&
                string.Equals(other.ReportPath, ReportPath, StringComparison.Ordinal) &&
                Enumerable.SequenceEqual(other.PageFilterGroups.AllowNull(), PageFilterGroups.AllowNull(), StringComparer.OrdinalIgnoreCase) &&
                Enumerable.SequenceEqual(other.PageFilterNames.AllowNull(), PageFilterNames.AllowNull(), StringComparer.OrdinalIgnoreCase) &&
                other.PageFilterKeywords.AllowNull().SequenceEqual(PageFilterKeywords.AllowNull(), (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) &&
                other.UseMultiType == UseMultiType &&
                other.UseDataNames == UseDataNames &&
                other.UseInspectionPlanFilter == UseInspectionPlanFilter &&
                other.UseAdvancedFilter == UseAdvancedFilter;
        }

        #endregion
    }
}
