/*
 * Builds a tooltip view model from tooltip entries and keeps its filtering in step with a shared
 * set of collapsed identifiers. Each group entry becomes a parent item followed by one item per
 * child. When a collapsible item's filtered state changes, the shared set is updated and all items
 * are filtered again. That pass also shows or hides the fallback line and hides lines without
 * content at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public sealed class ElementTooltip
    {
        public ElementTooltip(ITooltipEntry tooltipEntry)
            : this
            (
                new TooltipCollection(new[] { tooltipEntry })
            )
        {
        }

        /// <summary>
        /// The view model has to exist before UpdateEntries, which reads its items; filter editor
        /// mode is turned off only after this first filtering pass.
        /// </summary>
        public ElementTooltip(TooltipCollection collection, TooltipLine title = null, ITooltipExtensionViewModel extension = null, SizeToContent sizeToContent = SizeToContent.WidthAndHeight, double width = double.NaN, double height = double.NaN)
        {
            this.TooltipViewModel = this.CreateTooltipViewModel(collection, title, extension);
            this.SizeToContent = sizeToContent;
            this.Width = width;
            this.Height = height;
            this.UpdateEntries();
            this.TooltipViewModel.EnableFilterEditorMode(false);
        }

        /// <summary>
        /// Skips senders that are not tooltip items, have no content or have no identifier. For
        /// collapsible items, the new state is recorded in the shared set, which every later
        /// UpdateEntries reads.
        /// </summary>
        private void IsFilteredChanged(object sender, EventArgs e)
        {
            if (!(sender is TooltipItemViewModel entry) || entry.TooltipContent == null || entry.Identifier.IsNullOrWhiteSpace())
            {
                return;
            }

            if (entry.IsCollapsible)
            {
                if (entry.IsFiltered)
                {
                    CollapsedTooltipIdentifiers.Instance.Add(entry.Identifier);
                }
                else
                {
                    CollapsedTooltipIdentifiers.Instance.Remove(entry.Identifier);
                }
            }
            this.UpdateEntries();
        }

        /// <summary>
        /// The handler is detached around each IsFiltered assignment, so notifications from these
        /// changes made here do not re-enter IsFilteredChanged. While the fallback line is shown,
        /// every non-collapsible item is hidden as well.
        /// </summary>
        private void UpdateEntries()
        {
            var entries = this.TooltipViewModel.Items.ToArray();
            var showFallbackLine = ShowFallbackLine(entries);
            foreach (var entry in entries)
            {
                if (entry.Identifier == "FALLBACKLINE")
                {
                    entry.IsFilteredChanged -= this.IsFilteredChanged;
                    entry.IsFiltered = !showFallbackLine;
                    entry.Update();
                    entry.IsFilteredChanged += this.IsFilteredChanged;
                }
                else if (entry.IsCollapsible)
                {
                    entry.IsFilteredChanged -= this.IsFilteredChanged;
                    entry.IsFiltered = CollapsedTooltipIdentifiers.Instance.Contains(entry.Identifier);
                    entry.IsFilteredChanged += this.IsFilteredChanged;
                }
                else if (showFallbackLine && entry.IsCollapsible == false)
                {
                    entry.IsFilteredChanged -= this.IsFilteredChanged;
                    entry.IsFiltered = true;
                    entry.IsFilteredChanged += this.IsFilteredChanged;
                }
            }


            // Filter empty lines at the beginning and end of the tooltip
            foreach (var entry in entries.Where(e=>e.IsFiltered == false && e.Identifier != "FALLBACKLINE"))
            {
                if (!this.FilterEmptyLines(entry))
                {
                    break;
                }
            }
            foreach (var entry in entries.Where(e => e.IsFiltered == false && e.Identifier != "FALLBACKLINE").Reverse())
            {
                if (!this.FilterEmptyLines(entry))
                {
                    break;
                }
            }

            this.TooltipViewModel.Update();
        }

        /// <summary>
        /// True when every collapsible item other than the fallback line is collapsed and no
        /// non-empty item with content counts as non-collapsible. Example: items A and B are both
        /// collapsible and both in the set, and nothing else has content, so the result is true.
        /// </summary>
        private bool ShowFallbackLine(IReadOnlyCollection<TooltipItemViewModel> entries)
        {
            return entries.Where(e=>e.IsCollapsible && e.Identifier != "FALLBACKLINE").All(e => CollapsedTooltipIdentifiers.Instance.Contains(e.Identifier)) &&
                   !entries.Any(e => !e.IsEmpty && e.TooltipContent != null && !this.IsEntryCollapsible(e));
        }

        /// <summary>
        /// A group counts as collapsible if it is itself collapsible or, failing that, if all its
        /// child lines are; a group with no children therefore counts as collapsible.
        /// </summary>
        private bool IsEntryCollapsible(TooltipItemViewModel entry)
        {
            if (entry.TooltipContent is TooltipGroupViewModel group)
            {
                if (!group.IsCollapsible)
                {
                    return group.Children.All(line => line.IsCollapsible);
                }

                return true;
            }

            return entry.IsCollapsible;
        }

        /// <summary>
        /// Hides a non-collapsible item with no content and returns true, so trimming goes on; any
        /// other item returns false and stops the trim from that side.
        /// </summary>
        private bool FilterEmptyLines(TooltipItemViewModel entry)
        {
            if (!entry.IsCollapsible && entry.TooltipContent == null)
            {
                entry.IsFilteredChanged -= this.IsFilteredChanged;
                entry.IsFiltered = true;
                entry.IsFilteredChanged += this.IsFilteredChanged;
                return true;
            }

            return false;
        }

        /// <summary>
        /// realEntries keeps only the top-level items, and each group's parent item holds its child
        /// items; entries is the flat list with the children placed after their parent.
        /// </summary>
        private TooltipViewModel CreateTooltipViewModel(TooltipCollection collection, TooltipLine title = null, ITooltipExtensionViewModel extension = null)
        {
            var entries = new List<TooltipItemViewModel>();
            var realEntries = new List<TooltipItemViewModel>();
            var valueFactory = HierarchicTooltipValueFactory.Factory;
            foreach (var entry in collection)
            {
                var entryViewModel = HierarchicTooltipEntryFactory.Factory.CreateViewModel(entry, valueFactory);
                if (entryViewModel is TooltipGroupViewModel group)
                {
                    var collapsedEntries = group.Children.Select(c => new TooltipItemViewModel(c, null)).ToList();
                    var parentGroup = new TooltipItemViewModel(entryViewModel, collapsedEntries);
                    entries.Add(parentGroup);
                    realEntries.Add(parentGroup);
                    collapsedEntries.ForEach(c => entries.Add(c));
                }
                else
                {
                    var realEntry = new TooltipItemViewModel(entryViewModel, null);
                    entries.Add(realEntry);
                    realEntries.Add(realEntry);
                }
            }

            return new TooltipViewModel(realEntries, entries, title != null ? new TooltipLineViewModel(title, valueFactory) : null, extension);
        }

        public TooltipViewModel TooltipViewModel { get; }

        public SizeToContent SizeToContent { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
