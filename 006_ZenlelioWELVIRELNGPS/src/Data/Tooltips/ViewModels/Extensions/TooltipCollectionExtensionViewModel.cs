/*
 * Turns a tooltip collection into item view models for a tooltip extension with a fixed title.
 * Each entry gets a view model from the hierarchic factories, and a group also wraps its children.
 * A flat list of top-level and child items receives the display flags, while Items exposes only
 * the top-level ones. Initialization does no work, and the view model always reports itself
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips.ViewModels.Extensions;

public class TooltipCollectionExtensionViewModel : ViewModelBase, ITooltipExtensionViewModel
{
    public TooltipCollectionExtensionViewModel(string title, TooltipCollection content)
    {
        Title = title;
        var items = new List<TooltipItemViewModel>();
        var itemReferences = new List<TooltipItemViewModel>();
        var valueFactory = HierarchicTooltipValueFactory.Factory;

        foreach (ITooltipEntry tooltipEntry in content)
        {
            ITooltipEntryViewModel entryViewModel = HierarchicTooltipEntryFactory.Factory.CreateViewModel(tooltipEntry, valueFactory);

            if (entryViewModel is TooltipGroupViewModel tooltipGroupViewModel)
            {
                // handle sub elements
                var childList = tooltipGroupViewModel.Children.Select(c => new TooltipItemViewModel(c)).ToList();
                var item = new TooltipItemViewModel(entryViewModel, childList);

                items.Add(item);
                // The flat list holds the group and its direct children so the flags set below
                // reach both, while Items keeps only the group.
                itemReferences.Add(item);
                itemReferences.AddRange(childList);
            }
            else
            {
                var item = new TooltipItemViewModel(entryViewModel);

                items.Add(item);
                itemReferences.Add(item);
            }
        }

        // Entries identified as FALLBACKLINE are marked filtered, and HideIfEmpty is set on every
        // item in the flat list.
        itemReferences.Where(i => i.Identifier == "FALLBACKLINE").ForEach(f => f.IsFiltered = true);
        itemReferences.ForEach(i => i.HideIfEmpty = true);

        Items = items;
    }

    public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel(TimeSpan.Zero);

    public ObservableCollection<PageReferenceViewModel> References { get; } = [];

    public IReadOnlyCollection<TooltipItemViewModel> Items { get; set; }

    public string Title { get; }

    public bool IsInitialized { get; } = true;

    public async Task Initialize()
    {
        await Task.FromResult(0);
    }
}
