/*
 * Changes the report's page filter when a hyperlink fires, depending on the action's Type and
 * Value. Interactive sends a DisplayPageFilterMessage through the context's messenger. The Add and
 * Remove types rebuild the name, group or tag filter from the currently visible set. The two reset
 * types either clear the filter or restore a clone of the original. GetVisibleNames supplies the
 * visible set, and ToString passes Description through the system expression engine, so an
 * expression in Value is shown evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	/// <summary>
	///   Permit to apply a PageFilter on a Page
	/// </summary>
	[I18NDescription("Name", typeof(PageFilterHyperRefAction))]
	[I18NCategory("Category", typeof(PageFilterHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(PageFilterHyperRefActionViewModel), typeof(PageFilterHyperRefActionEditor))]
	public class PageFilterHyperRefAction : HyperRefAction
	{
		/// <inheritdoc />
	    public PageFilterHyperRefAction()
		{
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
			    switch (Type)
			    {
			        case PageFilterHyperRefActionType.Interactive:
			        case PageFilterHyperRefActionType.ResetFilter:
			        case PageFilterHyperRefActionType.ResetFilterToDefault:
			        {
			            return ResourceHelper.Get<PageFilterHyperRefActionType>(this.Type.ToString()) ?? "";
                    }
			        default:
			        {
			            return ResourceHelper.Get<PageFilterHyperRefActionType>(Type.ToString()) + " '" + Value + "'";
			        }
			    }
            }
		}

        public PageFilterHyperRefActionType Type { get; set; }

        /// <summary>
        /// The name, group or tag that the Add and Remove types act on; the other types do not read
        /// it.
        /// </summary>
        public string Value { get; set; }

        /// <inheritdoc />
        public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
        {
            var pageFilter = context.Report.Pages.PageFilter;

            switch (this.Type)
            {
                case PageFilterHyperRefActionType.Interactive:
                    context.Messenger.Send(new DisplayPageFilterMessage());
                    break;

                case PageFilterHyperRefActionType.AddFilteredName:
                    // Adding a name to the filtered set means hiding it: Value is dropped from the
                    // visible names, so visible {A, B, C} with Value B leaves a filter showing {A,
                    // C}.
                    pageFilter.NameFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.NameFilter, p => p.PageDescription).Except(new[] { Value }));
                    break;

                case PageFilterHyperRefActionType.RemoveFilteredName:
                    // Removing a name from the filtered set shows it again: Value is appended to
                    // the visible names, so {A, C} with Value B becomes {A, C, B}.
                    pageFilter.NameFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.NameFilter, p => p.PageDescription).Append(Value));
                    break;

                case PageFilterHyperRefActionType.AddFilteredGroup:
                    pageFilter.GroupFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.GroupFilter, p => p.Group).Except(new[] { Value }));
                    break;

                case PageFilterHyperRefActionType.RemoveFilteredGroup:
                    pageFilter.GroupFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.GroupFilter, p => p.Group).Append(Value));
                    break;

                case PageFilterHyperRefActionType.AddFilteredTag:
                    // Tags come from each page's KeywordList values, so this uses the overload
                    // whose selector returns a sequence per page.
                    pageFilter.TagFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.TagFilter, p => p.KeywordList.Values).Except(new[] { Value }));
                    break;

                case PageFilterHyperRefActionType.RemoveFilteredTag:
                    pageFilter.TagFilter = new PageNameFilter(GetVisibleNames(context, pageFilter.TagFilter, p => p.KeywordList.Values).Append(Value));
                    break;

                case PageFilterHyperRefActionType.ResetFilter:
                    context.Report.Pages.PageFilter = null;
                    break;

                case PageFilterHyperRefActionType.ResetFilterToDefault:
                    // A clone is assigned rather than OriginalPageFilter itself, so the current
                    // filter and the original stay separate objects.
                    context.Report.Pages.PageFilter = (PageFilter)context.Report.Pages.OriginalPageFilter.Clone();
                    break;

                default:
                    // A Type not listed above fails here rather than leaving the filter unchanged.
                    throw new System.ArgumentOutOfRangeException();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// An active filter already lists what is visible, so its VisibleNames are returned as they
        /// are. Otherwise every visible page gives its value, and null, empty and duplicate values
        /// are dropped. Visible pages with groups A, A, empty and B give {A, B}.
        /// </summary>
        private static IEnumerable<string> GetVisibleNames(IHyperRefExecutionContext context, PageNameFilter filter, Func<Page, string> selector)
        {
            if (filter.IsActive)
            {
                return filter.VisibleNames;
            }

            return context.Report.Pages.AllPages
                                        .Where(p => p.Visible)
                                        .Select(selector)
                                        .Where(n => !string.IsNullOrEmpty(n))
                                        .Distinct();
        }

        /// <summary>
        /// Follows the same rule as the single-value overload, but each page may give several
        /// values, which SelectMany flattens before the empty and duplicate checks.
        /// </summary>
        private static IEnumerable<string> GetVisibleNames(IHyperRefExecutionContext context, PageNameFilter filter, Func<Page, IEnumerable<string>> selector)
        {
            if (filter.IsActive)
            {
                return filter.VisibleNames;
            }

            return context.Report.Pages.AllPages
                                        .Where(p => p.Visible)
                                        .SelectMany(selector)
                                        .Where(n => !string.IsNullOrEmpty(n))
                                        .Distinct();
        }

        private string EvaluateExpression(Element.Element element, string expression)
        {
            // Without an element linked to a page and report there is no system information to
            // evaluate against, so the text comes back unchanged.
            if (element?.Page?.Report == null)
            {
                return expression;
            }

            try
            {
                var val = Zenlelio.WELVIREL.Globals.SystemExpressions.SystemExpressionEngine.ThreadInstance.ParseAndEval(element.Page.Report.SystemInformation, new PiWebSystemVarUserData(element), expression, out var type);

                // A null result, or any exception thrown while parsing or evaluating, also falls
                // back to the raw text, so ToString shows the unevaluated Description instead of
                // failing.
                return val != null ? Convert.ToString(val) : expression;
            }
            catch (Exception)
            {
                return expression;
            }
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteEnumElement(nameof(Type), Type);
            node.WriteStringElement(nameof(Value), Value);
        }

        /// <inheritdoc />
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
            {
                return true;
            }

            // These names match the ones Serialize writes through nameof; unknown names return
            // false.
            switch (node.Name)
            {
                case nameof(Type):
                    Type = node.ReadEnumElement<PageFilterHyperRefActionType>();
                    return true;
                case nameof(Value):
                    Value = node.ReadStringElement();
                    return true;
                default:
                    return false;
            }
        }

		/// <inheritdoc />
		public override string ToString(Element.Element ownerElement)
		{
            return EvaluateExpression(ownerElement, this.Description);
		}
	}
}
