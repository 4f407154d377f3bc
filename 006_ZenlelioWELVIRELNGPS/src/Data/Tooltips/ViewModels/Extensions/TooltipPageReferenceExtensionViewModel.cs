/*
 * Finds other pages of the same page collection whose elements are bound to the given inspection
 * plan entities, and lists them as navigable page references. Initialize captures the calling
 * thread's dispatcher and runs the search as a worker task under the task manager, which reports
 * progress and can cancel it. The worker counts hits per entity and posts each hit back to the
 * dispatcher, which builds the reference and adds it to References. NavigateCommand sends a
 * go-to-page message for the chosen reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Dispatcher = System.Windows.Threading.Dispatcher;
using Globals = Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips.ViewModels.Extensions;

public class TooltipPageReferenceExtensionViewModel : ViewModelBase, ITooltipExtensionViewModel
{
    private readonly IDataBindingService _DataBindingService;
    private readonly IReadOnlyCollection<IInspectionPlanEntity> _Entities;
    private readonly Page _ActualPage;
    private readonly PathInformation _CommonParent;

    private bool _IsInitialized;

    public TooltipPageReferenceExtensionViewModel(IDataBindingService dataBindingService, Page actualPage, params IInspectionPlanEntity[] entities)
    {
        if (entities.IsNullOrEmpty())
        {
            throw new ArgumentException(nameof(entities));
        }

        _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
        _Entities = entities;
        _ActualPage = actualPage ?? throw new ArgumentNullException(nameof(actualPage));
        // Reference paths are shown relative to the common parent of the entities' parent part
        // paths. Entities without a parent part path are left out of that calculation.
        _CommonParent = entities.Select(p => p.Path.ParentPartPath).Distinct().FilterNull().FindCommonParent();

        // With several entities, references are grouped by their relative path, so each group
        // collects the pages found for one path.
        if (!entities.IsSingle() &&
            CollectionViewSource.GetDefaultView(References) is { CanGroup: true } collectionView)
        {
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PageReferenceViewModel.Path)));
        }
    }

    private static void ExecuteNavigateCommand(PageReferenceViewModel page)
    {
        // A null page or a page without a report does nothing. Otherwise the report's hyper-ref
        // messenger receives the page index and the page model ID.
        page?.Model.Report?.HyperRefActionHandler.HyperRefExecutionMessenger.Send(new GoToPageMessage(page.PageIndex, page.Model.ID, null));
    }

    private void CollectPageReferences(IReadOnlyCollection<IInspectionPlanEntity> entities, Page actualPage, Dispatcher dispatcher, INotifier notifier, CancellationToken ct)
    {
        if (actualPage.IsDisposed)
        {
            return; // blind protection against useless run
        }

        var entityCounts = new Dictionary<IInspectionPlanEntity, int>();
        List<Page> pages = actualPage.PageCollection.Where(p => !p.Equals(actualPage)).ToList();

        notifier.PushScope(100, 0, pages.Count);
        notifier.ProgressMode = ProgressMode.DiscreteAbsolute;

        foreach (Page page in pages)
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }

            // early out if all entities do have at least 5 references
            if (entityCounts.Count == entities.Count)
            {
                if (entityCounts.Values.All(c => c >= 5))
                {
                    return;
                }
            }

            notifier.SetProgress();

            foreach (IInspectionPlanEntity entity in entities)
            {
                if (!entityCounts.TryGetValue(entity, out int entityCount))
                {
                    entityCount = 0;
                }

                // skip entity, if the current page has already at least 5 references of the entity
                // skip, when not data binding match
                if (entityCount >= 5 ||
                    page.IsDisposed ||
                    !PageHasDataBindingMatch(_DataBindingService, page, entity))
                {
                    continue;
                }

                entityCounts[entity] = entityCount + 1;
                // The reference is built on the dispatcher captured in Initialize, so References
                // and the thumbnail are changed on that thread rather than on the worker.
                dispatcher.BeginInvoke(new Action<Page, IInspectionPlanEntity>(AddToReferences), page, entity);
            }
        }
    }

    private void AddToReferences(Page page, IInspectionPlanEntity entity)
    {
        // An entity whose path equals the common parent keeps its full path. No flagged pages are
        // passed.
        var pageReference = new PageReferenceViewModel(_CommonParent != entity.Path ? entity.Path.RelativeTo(_CommonParent) : entity.Path, page, null);

        pageReference.UpdateThumbnail(false);
        References.Add(pageReference);
    }

    private static bool PageHasDataBindingMatch(IDataBindingService dataBindingService, Page page, IInspectionPlanEntity entity)
    {
        // Without a connected inspection plan service on the page's report, the page cannot match.
        if (page?.Report?.InspectionPlanService is not { IsConnected: true })
        {
            return false;
        }

        // count measurements with references to entity or any depending characteristic that is contained in the same inspection plan(s).
        var matchEntity = new HashSet<IInspectionPlanEntity> { entity };

        // Dependent characteristics are added when the service returns them. If that call throws,
        // matching falls back to the entity alone.
        try
        {
            matchEntity.UnionWith(page.Report.InspectionPlanService.GetDependentCharacteristics(entity));
        }
        catch (Exception)
        {
            // ignored, may not be supported
        }

        foreach (var element in Globals.ElementFinder.FindAll<Element.Element>(page))
        {
            // An element counts only when it requests measurement data on update and any of its
            // bound entities is in the match set. The first such element ends the search.
            if (element.RequestedMeasurementDataOnUpdate != MeasurementDataType.None &&
                dataBindingService.GetEntities(element, false).ToHashSet().Overlaps(matchEntity))
            {
                return true;
            }
        }

        return false;
    }

    public ICommand NavigateCommand { get; } = new Command<PageReferenceViewModel>(ExecuteNavigateCommand);

    public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel(TimeSpan.Zero);

    public ObservableCollection<PageReferenceViewModel> References { get; } = [];

    /// <summary>
    /// With exactly one entity the title names it; otherwise a generic title is used.
    /// </summary>
    public string Title => _Entities.Count == 1
        ? ResourceHelper.Format<TooltipPageReferenceExtensionViewModel>("FurtherReferencesTo", _Entities.First().Name)
        : ResourceHelper.Get<TooltipPageReferenceExtensionViewModel>("FurtherReferences");

    public bool IsInitialized
    {
        get { return _IsInitialized; }
        set
        {
            Set(ref _IsInitialized, value);
        }
    }

    public async Task Initialize()
    {
        // Clearing first lets a repeated Initialize start over. IsInitialized turns true before
        // the search, while results are still arriving.
        References.Clear();

        IsInitialized = true;

        // CurrentDispatcher belongs to the calling thread, so Initialize has to run on the thread
        // that owns References.
        var dispatcher = Dispatcher.CurrentDispatcher;

        await TaskManager.Run((n, ct) => Task.Run(() => CollectPageReferences(_Entities, _ActualPage, dispatcher, n, ct), ct), ResourceHelper.Get<TooltipPageReferenceExtensionViewModel>("SearchingForReferences"), null, true);
    }
}
