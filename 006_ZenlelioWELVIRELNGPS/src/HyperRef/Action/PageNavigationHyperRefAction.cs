using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Zenlelio.WELVIREL.Globals.LocalizableStringExtensions;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
    /// <summary>
    ///     This HyperRef action creates an action which navigates to a certain page <see cref="PageID" /> or pageIndex.
    /// </summary>
    [I18NDescription("Name", typeof(PageNavigationHyperRefAction))]
    [HyperRefConfigurationEditor(typeof(PageNavigationHyperRefActionViewModel), typeof(PageNavigationHyperRefActionEditor))]
    public sealed class PageNavigationHyperRefAction : HyperRefAction, IReportNavigationDataProvider
    {
        /// <summary>
        /// Passed on when building navigation data at execution time; the constructor rejects null,
        /// so it is always set.
        /// </summary>
        private readonly IInstanceResolver _InstanceResolver;

        /// <summary>
        /// The four Use* flags default to true and are part of equality and serialization, so a new
        /// flag must be added to Equals, Serialize and Deserialize too.
        /// </summary>
        public bool UseMultiType
        {
            get;
            set;
        } = true;

        public bool UseDataNames
        {
            get;
            set;
        } = true;

        public bool UseInspectionPlanFilter
        {
            get;
            set;
        } = true;

        public bool UseAdvancedFilter
        {
            get;
            set;
        } = true;

        // ReSharper disable once MemberCanBeProtected.Global
        public PageNavigationHyperRefAction(IInstanceResolver instanceResolver)
        {
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        /// <summary>
        ///     Index of the destination page.
        /// </summary>
        public int? PageIndex
        {
            get;
            set;
        }

        /// <summary>
        ///     ID of the destination page.
        /// </summary>
        public PageID PageID
        {
            get;
            set;
        }

        /// <summary>
        ///     Describes the action, e.g. for displaying in the context menu.
        /// </summary>
        public override string Description => ResourceHelper.Get<PageNavigationHyperRefAction>("Name");

        /// <summary>
        ///     Create a HyperRefAction with a specific target page
        /// </summary>
        /// <param name="instanceResolver"></param>
        /// <param name="page">The targeted page</param>
        /// <returns>A hyperref action which jumps to the targeted page</returns>
        public static PageNavigationHyperRefAction CreateGotoPage(IInstanceResolver instanceResolver, Page page)
        {
            // PageID is always taken from the page. PageIndex is filled only when the page belongs
            // to a report, and otherwise stays null.
            var action = new PageNavigationHyperRefAction(instanceResolver) { PageID = page.ID };
            if (page.Report != null)
            {
                action.PageIndex = page.Report.Pages.IndexOf(page);
            }

            return action;
        }

        /// <summary>
        ///     Implementation of the execution method. Asynchronously executes the hyperref navigation action to a page.
        /// </summary>
        /// <param name="context">Context passed from execution call</param>
        /// <param name="notifier">Progress notification sink from the execution chain</param>
        /// <param name="cancelToken">Cancellation token from the execution chain</param>
        /// <returns>A completed task</returns>
        public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
        {
            try
            {
                // This instance goes in as the navigation data provider, so its Use* flags and
                // empty page filter arrays reach the navigation data.
                var navigationData = ReportNavigationData.CreateReportNavigationDataFromOwnerElement(context.OwnerElement, _InstanceResolver, this);
                // Both index and ID are sent, and the receiver picks the page. Nothing is awaited,
                // so the returned task is already complete.
                context.Messenger.Send(new GoToPageMessage(PageIndex, PageID, navigationData));
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // The message carries the innermost exception's text, and the original stays
                // attached as the inner exception of the rethrown one.
                Log.Error(ResourceHelper.Format<PageNavigationHyperRefAction>("HyperRefError_Message", ex.GetBaseException().Message), ex);
                throw new Exception(ResourceHelper.Format<PageNavigationHyperRefAction>("HyperRefError_Message", ex.GetBaseException().Message), ex);
            }
        }

        /// <summary>
        ///     Provides a string representation of this instance.
        /// </summary>
        /// <param name="ownerElement">owner element, whose page is being navigated to.</param>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString(global::Zenlelio.WELVIREL.NGPS.Element.Element ownerElement)
        {
            var sb = new StringBuilder();
            // With no owning page or report, no target page is found, and the text falls back to
            // the stored index or the plain name.
            var page = GetTargetPage(ownerElement.Page?.Report);

            if (page != null)
            {
                if (!string.IsNullOrWhiteSpace(page.GetLocalizedPageDescription()))
                {
                    // Page indexes are zero-based but shown one-based, so index 0 reads as page 1.
                    sb.AppendLine(ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToNamedPage", page.PageIndex + 1, page.GetLocalizedPageDescription()));
                }
                else
                {
                    sb.AppendLine(ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToPage", page.PageIndex + 1));
                }
            }
            else if (PageIndex != null)
            {
                // The same one-based display as above, used when no page could be resolved in the
                // current report.
                sb.AppendLine(ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToPage", PageIndex + 1));
            }
            else
            {
                sb.AppendLine(ResourceHelper.Get<PageNavigationHyperRefAction>("Name"));
            }

            if (ApplySearchCriteriaMode != ApplySearchCriteriaMode.None)
            {
                sb.AppendLine(ResourceHelper.Get<PageNavigationHyperRefAction>("ApplySearchCriterionText"));
            }

            if (ApplyDatabindingFromSourceElement)
            {
                sb.AppendLine(ResourceHelper.Get<PageNavigationHyperRefAction>("ApplyDataBindingText"));
            }

            return sb.ToString();
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes on PageIndex only. That agrees with Equals because equal actions always share
            // PageIndex. PageID plays no part in either.
            return PageIndex.GetHashCode();
        }

        /// <summary>
        ///     Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as PageNavigationHyperRefAction);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="PageNavigationHyperRefAction" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The other <see cref="PageNavigationHyperRefAction" /> to check for equality.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="PageNavigationHyperRefAction" /> is equal to this instance; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool Equals(PageNavigationHyperRefAction other)
        {
            return other != null &&
                   other.PageIndex == PageIndex &&
                   other.ApplyDatabindingFromSourceElement == ApplyDatabindingFromSourceElement &&
                   other.ApplySearchCriteriaMode == ApplySearchCriteriaMode &&
                   Equals(other.Favorite, Favorite) &&
                   other.UseMultiType == UseMultiType &&
                   other.UseDataNames == UseDataNames &&
                   other.UseInspectionPlanFilter == UseInspectionPlanFilter &&
                   other.UseAdvancedFilter == UseAdvancedFilter;
        }

        /// <summary>
        ///     Determines what page to navigate to given our report.
        /// </summary>
        /// <param name="report">Report containing the page to navigate to.</param>
        /// <returns>The destination page for the navigation.</returns>
        private Page GetTargetPage(Report report)
        {
            Page destination = null;
            if (report != null)
            {
                // PageID takes precedence. The index is used only when the ID is empty or the
                // lookup gives null.
                if (PageID != PageID.Empty)
                {
                    destination = report.Pages[PageID];
                }
                if (destination == null)
                {
                    // A stored index may point past the end of the report. For example, index 5
                    // with 3 pages yields null instead of an indexer error.
                    if (PageIndex != null &&
                        PageIndex.Value >= 0 &&
                        PageIndex.Value < report.Pages.Count)
                    {
                        destination = report.Pages[(int)PageIndex];
                    }
                }
            }
            return destination;
        }

        /// <summary>
        ///     Begins the deserialization.
        /// </summary>
        /// <param name="version">The version.</param>
        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);

            // Clears any index set earlier, such as by CreateGotoPage. A file without a PageIndex
            // or PageNumber element then loads with a null index. The other properties are not
            // reset here.
            PageIndex = null;
        }

        /// <summary>
        ///     Serializes the object
        /// </summary>
        /// <param name="node">A writable node</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // A null index is omitted on write. Reading it back relies on the reset in
            // BeginDeserialization to restore null.
            if (PageIndex != null)
            {
                node.WriteIntegerElement("PageIndex", (int)PageIndex);
            }

            // Always written, even when it is PageID.Empty.
            node.WriteStringElement("PageID", PageID.ToInvariantString());
            node.WriteEnumElement("ApplySearchCriteriaMode", ApplySearchCriteriaMode);

            // The favorite is saved only in Msel mode. In any other mode a set Favorite is not
            // written and is absent after a reload.
            if (ApplySearchCriteriaMode == ApplySearchCriteriaMode.Msel && Favorite != null)
            {
                node.PushNode("Favorite");
                Favorite.Serialize(node);
                node.PopNode();
            }

            node.WriteBooleanElement("ApplyDatabindingFromSourceElement", ApplyDatabindingFromSourceElement);
            node.WriteBooleanElement("UseMultiType", UseMultiType);
            node.WriteBooleanElement("UseDataNames", UseDataNames);
            node.WriteBooleanElement("UseInspectionPlanFilter", UseInspectionPlanFilter);
            node.WriteBooleanElement("UseAdvancedFilter", UseAdvancedFilter);
        }

        /// <summary>
        ///     Deserializes the specified node.
        /// </summary>
        /// <param name="node">The source node.</param>
        /// <returns>
        ///     true if this node was deserialized successful; otherwise false.
        /// </returns>
        public override bool Deserialize(IReadableNode node)
        {
            // The base class handles its own elements first. Only names it does not consume are
            // matched here.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                // "PageNumber" is read the same way as "PageIndex".
                case "PageNumber":
                case "PageIndex":
                    // ReSharper disable once RedundantCast
                    var index = node.IsEmpty ? null : (ushort?)node.ReadIntegerElement();
                    PageIndex = (int?)index;
                    return true;
                case "PageID":
                    PageID = PageID.Parse(node.ReadStringElement());
                    return true;
                case "ApplyDatabindingFromSourceElement":
                    ApplyDatabindingFromSourceElement = node.ReadBooleanElement();
                    return true;
                case "ApplySearchCriteriaMode":
                    ApplySearchCriteriaMode = node.ReadEnumElement<ApplySearchCriteriaMode>();
                    return true;
                case "Favorite":
                    // A new favorite is created for each element and filled from the node's
                    // children.
                    Favorite = new SearchCriteriaFavorite();
                    node.Deserialize(Favorite);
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
                // False hands unknown elements back to the caller.
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Gets or sets if the databinding from the owning element should be applied.
        /// </summary>
        public bool ApplyDatabindingFromSourceElement
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the search criteria mode.
        /// </summary>
        public ApplySearchCriteriaMode ApplySearchCriteriaMode
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the favorite to be applied.
        /// </summary>
        public SearchCriteriaFavorite Favorite
        {
            get;
            set;
        }

        #region IReportNavigationDataProvider Members

        /// <summary>
        ///     Gets the page filter groups.
        /// </summary>
        public string[] PageFilterGroups => new string[0];

        /// <summary>
        ///     Gets the page filter names.
        /// </summary>
        public string[] PageFilterNames => new string[0];

        /// <summary>
        ///     Gets the page filter keywords.
        /// </summary>
        public string[] PageFilterKeywords => new string[0];

        #endregion
    }
}
