/*
 * Gathers the CAD mesh-model parts that a report's elements use, or that raw data offers, as
 * assets, and changes which models those elements carry. Page collection changes, CAD-related
 * element changes, and changes to Mode, SelectedElements, SelectedPage or IsActive raise
 * UpdateRequired so listeners know to reload. LoadModelsAsync picks a source by mode and runs on a
 * worker task, merging parts with the same metadata Guid into one asset that lists every element
 * using it. The raw-data connector is rebuilt on each inspection plan connection change and
 * cleared in Dispose. Dispose also writes PreventCadViewReset back to the global settings and
 * disposes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Properties;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using MeshModel = Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	/// <summary>
	/// This class is a repository for assets to manage and display them.
	/// </summary>
	public class AssetRepository : IDisposable
	{
		private readonly Report _Report;
		private readonly IPageSelectionService _PageSelectionService;
		private readonly CompositeDisposable _Subscription;
		private bool _IsActive;
		/// <summary>
		/// Null when the report has no raw data service; every raw-data path returns early in that
		/// case.
		/// </summary>
		private RawDataMeshModelConnector _RawDataMeshModelProvider;
		private AssetRepositoryMode _Mode;
		/// <summary>
		/// Null means no selection, so Elements mode then loads an empty list.
		/// </summary>
		private IEnumerable<CompoundLinkID> _SelectedElements;
		private PageID _SelectedPage;
		/// <summary>
		/// Holds one ChildElementChanged subscription per page; RegisterPages replaces the whole
		/// set.
		/// </summary>
		private CompositeDisposable _PageSubscriptions = new CompositeDisposable();

		/// <summary>
		/// Initializes a new instance of the <see cref="AssetRepository"/> class.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <exception cref="System.ArgumentNullException">report
		/// or
		/// pageSelectionService</exception>
		public AssetRepository(Report report, IPageSelectionService pageSelectionService)
		{
			_Report = report ?? throw new ArgumentNullException(nameof(report));
			_PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));

			// Read from the global settings here and written back in Dispose.
			PreventCadViewReset = GlobalSettings.Settings.PreventCadViewReset;

			if (_Report.RawDataService != null)
			{
				_RawDataMeshModelProvider = new RawDataMeshModelConnector(_Report.RawDataService);
			}

			_Report.InspectionPlanService.ConnectionStateChanged += InspectionPlanModel_ConnectionStateChanged;

			// This first raise of UpdateRequired happens before any caller can attach a handler.
			RegisterPages();

			var subscription = new CompositeDisposable();
			// Page collection changes are handled on the dispatcher thread and rebuild the
			// per-page subscriptions.
			subscription.Add(Observable.FromEventPattern(_Report.Pages, nameof(_Report.Pages.Changed))
										.ObserveOnDispatcher()
										.Subscribe(x => { RegisterPages(); }));
			_Subscription = subscription;

			// Set through the field, so the constructor does not raise UpdateRequired a second
			// time.
			_Mode = AssetRepositoryMode.Report;
		}

		/// <summary>
		/// Occurs when the repository needs to be updated.
		/// </summary>
		public event EventHandler<EventArgs> UpdateRequired;

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>
		/// The mode.
		/// </value>
		public AssetRepositoryMode Mode
		{
			get { return _Mode; }
			set
			{
				// Assigning the current mode again does nothing.
				if (_Mode != value)
				{
					_Mode = value;

					RaiseUpdateRequired();
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected elements.
		/// </summary>
		/// <value>
		/// The selected elements.
		/// </value>
		public IEnumerable<CompoundLinkID> SelectedElements
		{
			get { return _SelectedElements; }
			set
			{
				var current = _SelectedElements;
				// A null current or new selection always counts as a change; otherwise only a
				// different sequence in the same order does.
				if (current == null || value == null || !current.SequenceEqual(value))
				{
					_SelectedElements = value;

					// A new selection only affects what Elements mode loads, so other modes store
					// it without raising.
					if (Mode == AssetRepositoryMode.Elements)
					{
						RaiseUpdateRequired();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected page.
		/// </summary>
		/// <value>
		/// The selected page.
		/// </value>
		public PageID SelectedPage
		{
			get { return _SelectedPage; }
			set
			{
				if (_SelectedPage != value)
				{
					_SelectedPage = value;

					// The page only affects what Page mode loads, so other modes store it without
					// raising.
					if (Mode == AssetRepositoryMode.Page)
					{
						RaiseUpdateRequired();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the repository is active.
		/// </summary>
		/// <value>
		/// <c>true</c> if the repository is active; otherwise, <c>false</c>.
		/// </value>
		public bool IsActive
		{
			get { return _IsActive; }
			set
			{
				if (_IsActive != value)
				{
					_IsActive = value;

					// Only activation raises; while inactive, SetModelUpdateSettings,
					// RefreshModels and the status and usage marking all return early.
					if (_IsActive)
					{
						RaiseUpdateRequired();
					}
				}
			}
		}

		public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel(TimeSpan.Zero);

		/// <summary>
		/// Gets or sets a value indicating whether to prevent cad view reset.
		/// </summary>
		/// <value>
		///   <c>true</c> if to prevent cad view reset; otherwise, <c>false</c>.
		/// </value>
		public bool PreventCadViewReset { get; set; }

		#region Report Handling

		private void InspectionPlanModel_ConnectionStateChanged(object sender, EventArgs e)
		{
			// RawDataService is read again on every connection change, so the connector follows
			// the current service or becomes null.
			if (_Report.RawDataService != null)
			{
				_RawDataMeshModelProvider = new RawDataMeshModelConnector(_Report.RawDataService);
			}
			else
			{
				_RawDataMeshModelProvider = null;
			}
		}

		private void RaiseUpdateRequired()
		{
			UpdateRequired?.Invoke(this, EventArgs.Empty);
		}

		private void RegisterPages()
		{
			// The old subscriptions are disposed first, so repeated Changed events never leave a
			// page subscribed twice.
			_PageSubscriptions.Dispose();
			_PageSubscriptions = new CompositeDisposable();

			RaiseUpdateRequired();

			foreach (var page in _Report.Pages)
			{
				// Each page's child element changes are handled on the dispatcher thread.
				var subscription = Observable.FromEventPattern<PropertyChangedEventArgs>(page, nameof(page.ChildElementChanged))
											 .ObserveOnDispatcher()
											 .Subscribe(x => { PageOnChildElementChanged(x.Sender, x.EventArgs); });

				_PageSubscriptions.Add(subscription);
			}
		}

		private void PageOnChildElementChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			var changed = false;
			// For a CAD element, only structural edits, data, CAD data and undo/redo property
			// names count; any other property name is ignored.
			if (sender is ICadElement)
			{
				switch (eventArgs?.PropertyName)
				{
					case "ElementAdded":
					case "ElementRemoved":
					case "ElementMoved":
					case "Data":
					case "SetCadData":
					case "CadData":
					case "UndoRedo":
						{
							changed = true;
							break;
						}
				}
			}
			
			// A Data change on a content element also counts when ElementFinder finds at least one
			// CAD element on that element's page.
			if (sender is ContentElement element && eventArgs?.PropertyName == "Data")
			{
				if (ElementFinder.FindAll<Element.Element>(element.Page, false).Any(e => e is ICadElement))
				{
					changed = true;
				}
			}

			if (changed)
			{
				RaiseUpdateRequired();
			}
		}

		#endregion

		#region Asset Handling

		/// <summary>
		/// Loads the models.
		/// </summary>
		/// <param name="notifier">The progress monitor.</param>
		/// <param name="token">The token.</param>
		/// <returns></returns>
		public Task<List<Asset>> LoadModelsAsync(INotifier notifier, CancellationToken token)
		{
			// Uses the current mode and checks raw-data update status for Report mode.
			return LoadModelsAsync(Mode, true, notifier, token);
		}

		/// <summary>
		/// Loads the models.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <param name="notifier">The notifier.</param>
		/// <param name="token">The token.</param>
		/// <returns></returns>
		public Task<List<Asset>> LoadAvailableModelsAsync(AssetRepositoryMode mode, INotifier notifier, CancellationToken token)
		{
			// Skips the status check; Report and RawData modes instead mark assets used by the
			// selected elements.
			return LoadModelsAsync(mode, false, notifier, token);
		}

		/// <summary>
		/// Loads the models.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <param name="withModelStatus">if set to <c>true</c> [with model status].</param>
		/// <param name="notifier">The progress monitor.</param>
		/// <param name="token">The token.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">mode</exception>
		/// <returns></returns>
		private Task<List<Asset>> LoadModelsAsync(AssetRepositoryMode mode, bool withModelStatus, INotifier notifier, CancellationToken token)
		{
			// The token passed to Task.Run only stops a task that has not started yet; the loading
			// work itself never checks it.
			switch (mode)
			{
				case AssetRepositoryMode.Report:
					return Task.Run(() =>
					{
						var elements = GetElements(_Report, notifier);

						var assets = LoadModelsFromReport(elements, notifier).Cast<Asset>().ToList();

						if (withModelStatus)
						{
							SetModelStatus(assets, notifier);
						}
						else
						{
							SetIsUsedInSelectedElements(assets, notifier);
						}

						return assets;
					}, token);

				case AssetRepositoryMode.RawData:
					return Task.Run(() =>
					{
						var assets = LoadModelsFromRawData(notifier).Cast<Asset>().ToList();
						SetIsUsedInSelectedElements(assets, notifier);
						return assets;
					}, token);

				case AssetRepositoryMode.Elements:
					{
						// The query captures the current selection now, but it looks up pages and
						// elements only when the worker task enumerates it. Links to missing
						// pages, missing elements or non-CAD elements are dropped.
						var elements = (SelectedElements?.Select(linkId =>
						{
							var page = _Report.Pages[linkId.PageID];
							if (page == null)
							{
								return null;
							}

							return ElementFinder.Find(page, linkId.ElementID);
						}).FilterNull().OfType<ICadElement>());

						return Task.Run(() => LoadModelsFromReport(elements, notifier).Cast<Asset>().ToList(), token);
					}

				case AssetRepositoryMode.Page:
					{
						return Task.Run(() =>
						{
							// SelectedPage is read inside the task, so the value it has when the
							// task runs is used; a missing page gives null and so an empty list.
							var elements = GetElements(_Report.Pages[SelectedPage]);
							return LoadModelsFromReport(elements, notifier).Cast<Asset>().ToList();
						}, token);
					}

				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown asset repository mode.");
			}
		}

		#endregion

		#region Report Model

		/// <summary>
		/// Initializes the high resolution data for all elements with CAD.
		/// </summary>
		public void InitializeReportCadData(INotifier notifier)
		{
			// The whole CAD data is initialized first, and then each of its parts.
			foreach (var cadElement in GetElements(_Report, notifier).Where(e => e.CadData.HasCadData))
			{
				cadElement.CadData.MemoryEfficientCadData.InitializeData();

				foreach (var part in cadElement.CadData.MemoryEfficientCadData.Parts)
				{
					part.InitializeData();
				}
			}
		}

		/// <summary>
		/// Puts the models' scene nodes under one branch and renders it on a transparent background
		/// at the given size. The bitmap is frozen so other threads can read it. It is then written
		/// as PNG bytes by SelritraTools together with the render's model-to-view transform.
		/// </summary>
		public static byte[] RenderImage(RenderService renderService, MeshModelViewModel[] models, Size size)
		{
			var scene = new SceneBranch();
			scene.AddChildren(models.Select(m => m.SceneNode).ToArray());

			var result = renderService.RenderBitmap(new[] { scene }, new System.Windows.Size(size.Width, size.Height), Colors.Transparent);
			var image = result.BitmapSource;
			image.Freeze();

			using (var source = new MemoryStream())
			{
				SelritraTools.CreatePngSelritraImage(image, result.ViewState.ModelToViewTransform, source);

				return source.ToArray();
			}
		}

		private static IList<ICadElement> GetElements(Report report, INotifier notifier)
		{
			var result = new List<ICadElement>();
			if (report == null)
			{
				return result;
			}

			// The progress scope has one step per page.
			using var scope = notifier.PushScope(100, 0, report.Pages.Count);

			// Page events are suspended while the pages are walked.
			report.Pages.SuspendEvents();

			foreach (var page in report.Pages)
			{
				notifier.SetProgress();
				// The page number is shown one-based; for example, index 0 of 3 pages is shown as
				// page 1 of 3.
				notifier.SendMessage(ResourceHelper.Format<AssetRepository>("ReadingPages", page.PageIndex + 1, report.Pages.Count));

				result.AddRange(ElementFinder.FindAll(page, true).OfType<ICadElement>());
			}

			report.Pages.ResumeEvents();

			return result;
		}

		private IList<ICadElement> GetElements(Page page)
		{
			// Null is passed on; LoadModelsFromReport treats a null list as empty.
			if (page == null)
			{
				return null;
			}

			return ElementFinder.FindAll(page, true).OfType<ICadElement>().ToList();
		}

		private List<ReportAsset> LoadModelsFromReport(IEnumerable<ICadElement> elements, INotifier notifier)
		{
			var assets = new List<ReportAsset>();
			if (elements == null)
			{
				return assets;
			}

			// Elements without CAD data are dropped before the scope is sized, so the progress
			// counts only elements that contribute models.
			var cadElements = elements.Where(e => e.CadData.HasCadData).ToList();

			using var _ = notifier.PushScope(100, 0, cadElements.Count);

			foreach (var pageElem in cadElements)
			{
				// Every ICadElement passed in must also be an Element, or this cast throws.
				var elem = (Element.Element)pageElem;

				notifier.SetProgress();
				notifier.SendMessage(ResourceHelper.Format<AssetRepository>("LoadModelsStatus", elem.DisplayName, elem.Page.PageIndex + 1));

				// CAD data without parts forms a single asset keyed by its own metadata Guid;
				// otherwise each part becomes its own asset.
				if (pageElem.CadData.MemoryEfficientCadData.Parts == null || pageElem.CadData.MemoryEfficientCadData.Parts.Count == 0)
				{
					// Assets are merged by Guid. For example, if element A has parts G1 and G2 and
					// element B has G2, the result is G1 used by A and G2 used by A and B.
					var part = assets.FirstOrDefault(a => a.Id == pageElem.CadData.MemoryEfficientCadData.Metadata.Guid);
					if (part == null)
					{
						part = new ReportAsset(pageElem.CadData.MemoryEfficientCadData, pageElem.CadData.GetMeshModelUpdateSettings(pageElem.CadData.MemoryEfficientCadData.Metadata.Guid), this);
						assets.Add(part);
					}

					part.Usages.Add(pageElem);
				}
				else
				{
					foreach (var data in pageElem.CadData.MemoryEfficientCadData.Parts)
					{
						var part = assets.FirstOrDefault(a => a.Id == data.Metadata.Guid);
						if (part == null)
						{
							part = new ReportAsset(data, pageElem.CadData.GetMeshModelUpdateSettings(data.Metadata.Guid), this);
							assets.Add(part);
						}

						part.Usages.Add(pageElem);
					}
				}
			}

			return assets;
		}

		#endregion

		#region Raw Data Model

		/// <summary>
		/// Loads the models.
		/// </summary>
		/// <param name="notifier">The notifier.</param>
		/// <returns></returns>
		private List<RawDataAsset> LoadModelsFromRawData(INotifier notifier)
		{
			var assets = new List<RawDataAsset>();
			if (_RawDataMeshModelProvider == null)
			{
				return assets;
			}

			// A default token is never cancelled, so the calls below cannot be cancelled.
			CancellationToken token = new();

			notifier.SendMessage(ResourceHelper.Get<AssetRepository>("CheckDatabinding"));

			// The target entities must be set before models are listed, because the listing uses
			// them.
			SetRawDataTargetEntities();

			try
			{
				// Blocks the worker thread on each async call.
				foreach (string name in _RawDataMeshModelProvider.GetAvailableModelsAsync(token).Result)
				{
					// Names that were already listed are skipped, so each file name gives one
					// asset.
					if (assets.Any(a => a.FileName == name))
					{
						continue;
					}

					byte[] thumbnail = _RawDataMeshModelProvider.GetThumbnailAsync(name, token).Result;
					assets.Add(new RawDataAsset(name, thumbnail, _RawDataMeshModelProvider, this));
				}
			}
			catch (Exception)
			{
			}

			// Any exception ends the listing early, and the assets gathered so far are returned.
			return assets;
		}

		private void SetRawDataTargetEntities()
		{
			if (_RawDataMeshModelProvider == null)
			{
				return;
			}

			// Report mode uses the parent parts bound on all pages, made distinct by reference.
			// Other modes use only the page from the page selection service, not SelectedPage.
			if (Mode == AssetRepositoryMode.Report)
			{
				// The set collapses binding information objects that it considers equal before
				// their parent parts are collected.
				HashSet<PageDataBindingInformation> pageDataBindingInformations = new HashSet<PageDataBindingInformation>();
				pageDataBindingInformations.UnionWith(_Report.Pages.Select(p => p.GetPageDataBindingInformationForAllLayer(RequestDataMode.None, false)));
				IEnumerable<IInspectionPlanEntity> parentPartsFromDataBinding = pageDataBindingInformations
					.SelectMany(b => b.AllParentParts)
					.Distinct(new ReferenceEqualityComparer<IInspectionPlanEntity>());
				_RawDataMeshModelProvider.TargetEntities = parentPartsFromDataBinding
					.Select(RawDataHelper.GetRawDataTargetEntity)
					.ToArray();
			}
			else
			{
				IEnumerable<IInspectionPlanEntity> parentPartsFromDataBinding = _PageSelectionService.SelectedPage.GetPageDataBindingInformationForAllLayer(RequestDataMode.None, false).ParentPartsFromDataBinding;
				_RawDataMeshModelProvider.TargetEntities = parentPartsFromDataBinding
					.Select(RawDataHelper.GetRawDataTargetEntity)
					.ToArray();
			}
		}

		#endregion

		#region General

		/// <summary>
		/// Sets the model update settings.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="settings">The settings.</param>
		public void SetModelUpdateSettings(HashSetDictionary<ICadElement, ReportAsset> items, MeshModelUpdateSettings settings)
		{
			if (!IsActive || items == null || items.Count == 0)
			{
				return;
			}

			foreach (var item in items)
			{
				// Each element/asset pair stores the settings under the asset's Id in that
				// element's CAD data.
				item.Key.CadData.UpdateSettings[item.Value.Id] = settings;
			}

			RaiseUpdateRequired();
		}

		private void SetIsUsedInSelectedElements(IList<Asset> assets, INotifier notifier)
		{
			if (notifier == null)
			{
				throw new ArgumentNullException(nameof(notifier));
			}

			if (!IsActive || assets == null || assets.Count == 0)
			{
				return;
			}

			// The selection is resolved the same way as in Elements mode.
			var targetElements = SelectedElements?.Select(linkId =>
			{
				var page = _Report.Pages[linkId.PageID];
				if (page == null)
				{
					return null;
				}

				return ElementFinder.Find(page, linkId.ElementID);
			})
					.FilterNull()
					.OfType<ICadElement>()
					.ToList();

			if (targetElements == null || targetElements.Count == 0)
			{
				return;
			}

			// Used models are matched by Name, not Id. For example, a raw-data asset named "x" is
			// marked when a selected element contains a part named "x".
			var usedModels = LoadModelsFromReport(targetElements, notifier)
					.Select(a => a.Name)
					.ToList();

			if (usedModels.Count == 0)
			{
				return;
			}

			// Flags are only set to true, never reset to false.
			foreach (var asset in assets.Where(a => usedModels.Contains(a.Name)))
			{
				asset.IsUsedInElement = true;
			}
		}

		private void SetModelStatus(IList<Asset> assets, INotifier notifier)
		{
			if (notifier == null)
			{
				throw new ArgumentNullException(nameof(notifier));
			}

			if (assets == null)
			{
				throw new ArgumentNullException(nameof(assets));
			}

			// The status check needs an active repository, a connector and a connected inspection
			// plan; otherwise statuses are left unchanged.
			if (!IsActive || _RawDataMeshModelProvider == null || !_Report.InspectionPlanService.IsConnected)
			{
				return;
			}

			SetRawDataTargetEntities();

			// The list of available models is fetched once, blocking, and reused for every asset.
			var availableModels = _RawDataMeshModelProvider.GetAvailableModelInformationsAsync(CancellationToken.None).Result.ToArray();
			// A null UpdateSettings gives null, which differs from None, so assets without
			// settings are checked too.
			var rawDataAssets = assets.OfType<ReportAsset>().Where(a => a.UpdateSettings?.UpdateMode != MeshModelUpdateMode.None).ToList();

			using (notifier.PushScope(100, 0, rawDataAssets.Count))
			{
				foreach (var asset in rawDataAssets)
				{
					notifier.SendMessage(ResourceHelper.Format<AssetRepository>("CheckUpdateStatusMessage", asset.Name));
					
					asset.UpdateStatus = _RawDataMeshModelProvider.RefreshModel(availableModels, asset.Id, asset.Name, asset.UpdateSettings);

					notifier.SetProgress();
				}
			}
		}

		/// <summary>
		/// Refreshes the models.
		/// </summary>
		/// <param name="items">The items to refresh.</param>
		/// <param name="retainMeshModelViewConfiguration">if set to <c>true</c> the MeshModelView state is retained.</param>
		/// <param name="notifier">The notifier.</param>
		/// <param name="eventArgs">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
		public void RefreshModels(HashSetDictionary<ICadElement, ReportAsset> items, bool retainMeshModelViewConfiguration, INotifier notifier, DoWorkEventArgs eventArgs)
		{
			if (!IsActive || items.IsNullOrEmpty())
			{
				return;
			}

			// Null arguments are replaced with defaults, so callers may omit progress reporting
			// and cancellation.
			notifier ??= new Notifier();
			eventArgs ??= new DoWorkEventArgs(null);

			notifier.PushScope(100, 0, items.Keys.Count);

			foreach (var element in items.Keys)
			{
				// Cancellation is checked only between elements; elements already processed keep
				// their new models.
				if (eventArgs.Cancel)
				{
					break;
				}

				notifier.SetProgress();
				notifier.PushMessage(ResourceHelper.Format<AssetRepository>("RefreshModelProgressMessage", element.DisplayName, element.Page.PageIndex + 1));

				// Only updates whose status says a newer version is available are applied.
				var updates = items[element].Select(a => a.UpdateStatus).FilterNull().Where(status => status.Status == MeshModelStatus.NewVersionAvailable).ToArray();

				ReplaceModels(element, updates, retainMeshModelViewConfiguration);
			}

			RaiseUpdateRequired();
		}

		private static void ReplaceModels(ICadElement element, MeshModelPartUpdate[] updates, bool retainMeshModelViewConfiguration)
		{
			if (updates.IsNullOrEmpty())
			{
				return;
			}

			// Existing parts are keyed by Guid; an element without CAD data starts from an empty
			// set.
			var parts = new Dictionary<Guid, MeshModelPart>();
			if (element.CadData.HasCadData)
			{
				parts = element.CadData.MemoryEfficientCadData.GetMeshModel().Parts.ToDictionary(k => k.Metadata.Guid, v => v);
			}

			// Old parts are removed before new ones are added. For example, parts {A, B} with
			// update A→{C} become {B, C}. A new part whose Guid is already present leaves the
			// existing part in place.
			updates.ForEach(a => parts.Remove(a.OldModelUuid));

			foreach (var model in updates.SelectMany(u => u.NewModels).Where(m => !parts.ContainsKey(m.Metadata.Guid)))
			{
				parts.Add(model.Metadata.Guid, model);
			}

			foreach (var update in updates)
			{
				var newModelUuids = update.NewModels.Select(m => m.Metadata.Guid).ToArray();
				// The update settings, and optionally the view properties, are moved from the old
				// Guid to the new Guids.
				element.CadData.ReplaceMeshModelUpdateSettings(update.OldModelUuid, newModelUuids);
				if (retainMeshModelViewConfiguration)
				{
					element.CadData.ReplaceMeshModelProperties(update.OldModelUuid, newModelUuids);
				}
			}

			var combinedModel = MeshModel.MeshModel.CreateCombined(parts.Values.Select(MeshModel.MeshModel.FromMeshModelPart).ToArray());

			// Passes true here, not PreventCadViewReset as the other edit paths do.
			element.SetCadData(MemoryEfficientCadData.Create(combinedModel, parts.Values.ToArray().GenerateModelName()), true);
		}

		/// <summary>
		/// Loads the models from files.
		/// </summary>
		/// <param name="filenames">The filenames.</param>
		/// <param name="elements">The elements.</param>
		/// <param name="notifier">The notifier.</param>
		public void LoadModelsFromFiles(string[] filenames, IList<ICadElement> elements, Notifier notifier = null)
		{
			var newAssets = new List<Asset>();

			foreach (var file in filenames)
			{
				// Opening the file first means a missing or unreadable file throws here. No later
				// file is processed, and AddModelUsages is not called.
				using var _ = new FileStream(file, FileMode.Open, FileAccess.Read);
				var result = ModelLoader.LoadModel(file, notifier, true);
				// Files that the loader cannot turn into a model are skipped.
				if (result == null)
				{
					continue;
				}

				var newCadData = MemoryEfficientCadData.Create(result, result.Parts.ToArray().GenerateModelName());
				// Assets are grouped like LoadModelsFromReport, but with default update settings
				// and no usages.
				if (newCadData.Parts == null || newCadData.Parts.Count == 0)
				{
					var asset = newAssets.FirstOrDefault(a => a.Id == newCadData.Metadata.Guid);
					if (asset == null)
					{
						asset = new ReportAsset(newCadData, MeshModelUpdateSettings.CreateDefaultSettings(), this);
						newAssets.Add(asset);
					}
				}
				else
				{
					foreach (var data in newCadData.Parts)
					{
						var asset = newAssets.FirstOrDefault(a => a.Id == data.Metadata.Guid);
						if (asset == null)
						{
							asset = new ReportAsset(data, MeshModelUpdateSettings.CreateDefaultSettings(), this);
							newAssets.Add(asset);
						}
					}
				}
			}

			// Every new asset is added to every given element.
			AddModelUsages(newAssets, elements);
		}

		/// <summary>
		/// Adds the model usages.
		/// </summary>
		/// <param name="assets">The assets.</param>
		/// <param name="elements">The elements.</param>
		public void AddModelUsages(IList<Asset> assets, IList<ICadElement> elements)
		{
			foreach (var element in elements)
			{
				var parts = new Dictionary<Guid, MeshModelPart>();
				var data = element.CadData.MemoryEfficientCadData;
				// The element's current parts are the starting point; null CAD data starts from
				// none.
				data?.GetMeshModel().Parts.ForEach(p => parts[p.Metadata.Guid] = p);

				foreach (var asset in assets)
				{
					var part = asset.GetMeshModelPart();
					if (part == null)
					{
						// Each asset must provide a mesh part, or the whole call stops with this
						// exception.
						throw new Exception("Found an report asset without part");
					}

					// An asset's part replaces any existing part with the same Guid.
					parts[part.Metadata.Guid] = part;
				}

				var models = parts.Values.ToArray();
				// An element that already has CAD data is skipped when its models did not change,
				// so it keeps its current data.
				if (element.CadData.HasCadData && !MeshModelUpdateStatusHelper.AreModelsDifferent(element.CadData.MemoryEfficientCadData, models))
				{
					continue;
				}

				var name = models.GenerateModelName();

				var combinedModel = MeshModel.MeshModel.CreateCombined(models.Select(MeshModel.MeshModel.FromMeshModelPart).ToArray());
				element.SetCadData(MemoryEfficientCadData.Create(combinedModel, name), PreventCadViewReset);
			}

			// Raised once after all elements, even if none of them changed.
			RaiseUpdateRequired();
		}

		/// <summary>
		/// Replaces the model usages of one model by another one.
		/// </summary>
		/// <param name="oldModel">The old model.</param>
		/// <param name="newPart">The new part.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="elements">The elements in which the replacement shall take place.</param>
		/// <param name="retainMeshModelViewConfiguration">if set to <c>true</c> the <see cref="MeshModelView"/> configuration is retained.</param>
		/// <param name="notifier">The progress notifier.</param>
		/// <param name="eventArgs">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
		public void ReplaceModelUsages(Asset oldModel, MeshModelPart newPart, string fileName, IList<ICadElement> elements, bool retainMeshModelViewConfiguration, INotifier notifier, DoWorkEventArgs eventArgs)
		{
			notifier ??= new Notifier();
			eventArgs ??= new DoWorkEventArgs(null);

			// Only the file name, without its directory, becomes the new model name.
			var name = Path.GetFileName(fileName);

			notifier.PushScope(100, 0, elements.Count);

			foreach (var element in elements)
			{
				if (eventArgs.Cancel)
				{
					// Cancellation returns at once; elements already processed keep their
					// replacement.
					return;
				}

				notifier.SetProgress();
				notifier.PushMessage(ResourceHelper.Format<AssetRepository>("RefreshModelProgressMessage", element.DisplayName, element.Page.PageIndex + 1));

				var parts = new Dictionary<Guid, MeshModelPart>();
				if (element.CadData.HasCadData)
				{
					element.CadData.MemoryEfficientCadData.GetMeshModel().Parts.ForEach(p => parts[p.Metadata.Guid] = p);
				}

				// The new part is added even if the element did not contain the old model. For
				// example, {A, B} with A replaced by C becomes {B, C}, and {B} becomes {B, C}.
				if (parts.ContainsKey(oldModel.Id))
				{
					parts.Remove(oldModel.Id);
				}

				parts[newPart.Metadata.Guid] = newPart;

				element.CadData.ReplaceMeshModelUpdateSettings(oldModel.Id, new[] { newPart.Metadata.Guid });
				if (retainMeshModelViewConfiguration)
				{
					element.CadData.ReplaceMeshModelProperties(oldModel.Id, new[] { newPart.Metadata.Guid });
				}

				var combinedModel = MeshModel.MeshModel.CreateCombined(parts.Values.Select(MeshModel.MeshModel.FromMeshModelPart).ToArray());

				element.SetCadData(MemoryEfficientCadData.Create(combinedModel, name), PreventCadViewReset);
			}
		}

		/// <summary>
		/// Deletes model usages.
		/// </summary>
		/// <param name="elements">The selected cad elements.</param>
		/// <param name="assets">The assets to delete as usages.</param>
		public void DeleteModelUsages(HashSetDictionary<ICadElement, Guid> elements, IEnumerable<Asset> assets)
		{
			if (elements == null)
			{
				return;
			}
			foreach (var elem in elements.Keys)
			{
				// A multi-dictionary keeps every part that shares a Guid, so RemoveAll drops all
				// of them.
				MultiDictionary<Guid, MeshModelPart> parts = new MultiDictionary<Guid, MeshModelPart>();
				if (elem.CadData.HasCadData)
				{
					foreach (var p in elem.CadData.MemoryEfficientCadData.GetMeshModel().Parts)
					{
						parts.Add(p.Metadata.Guid, p);
					}
				}

				// Each Guid listed for the element is matched to the asset with that Id.
				var assetsArray = elements[elem].Select(a => assets.FirstOrDefault(asset => asset.Id == a)).ToArray();
				if (assetsArray.Any())
				{
					foreach (var asset in assetsArray)
					{
						parts.RemoveAll(asset.Id);

						// Passes null as the replacement IDs for the view properties and update
						// settings of the removed asset.
						elem.CadData.ReplaceMeshModelProperties(asset.Id, null);
						elem.CadData.ReplaceMeshModelUpdateSettings(asset.Id, null);
					}

					if (parts.Count > 0)
					{
						var model = MeshModel.MeshModel.CreateCombined(parts.Values.Select(MeshModel.MeshModel.FromMeshModelPart).ToArray());
						var cadData = MemoryEfficientCadData.Create(model, parts.Values.ToArray().GenerateModelName());

						// SetCadData runs synchronously on the report's dispatcher through Invoke.
						_Report.SynchronizationContext.Dispatcher.Invoke(() => { elem.SetCadData(cadData, PreventCadViewReset); });
					}
					else
					{
						// When no parts remain, the element's CAD data is set to null.
						_Report.SynchronizationContext.Dispatcher.Invoke(() => { elem.SetCadData(null, false); });
					}
				}
			}

			RaiseUpdateRequired();
		}
		#endregion

		public void Dispose()
		{
			// The current setting is persisted, so the next repository starts with it.
			GlobalSettings.Settings.PreventCadViewReset = PreventCadViewReset;

			_RawDataMeshModelProvider = null;

			_Subscription?.Dispose();
			_PageSubscriptions?.Dispose();
		}
	}
}
