/*
 * Builds the report's data services, hands them to a DataProvider, keeps their caches in step with
 * model and measurement events, and saves and loads their state with the report. The constructor
 * creates the services in dependency order. Several services get lambdas that read fields assigned
 * later in the constructor, such as _MeasurementService and _EditMeasurementService, so those
 * lambdas only work once construction has finished. Event handlers clear the plot data and data
 * binding caches, and measurement updates also recompute page status. Loading must call
 * BeginDeserialization, then Deserialize for each node, then EndDeserialization, because the
 * search criteria serializer is created in the first step and turned into the active store in the
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using DataBindingService = Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using MeasurementService = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using PathInformation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation;
using PiWebSettings = Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.PiWebSettings;

namespace Zenlelio.WELVIREL.NGPS.Data
{
   /// <summary>
   /// Factory for <see cref="DataProvider" />.<br/>
   /// Also acts as a <see cref="IExtendedSerializable" /> for QDB data.
   /// </summary>
   internal class DataProviderFactory : IExtendedSerializable
   {
      #region Fields

      /// <summary>
      /// Initial criterion for the store built in the constructor: the last N measurements, where N
      /// is read from the configuration when the class is initialised.
      /// </summary>
      private static readonly MeasurementSearchCriteria.SearchCriteriaDescription DefaultSearchCriteria =
         new MeasurementSearchCriteria.SearchCriteriaDescription
         {
            LastMeasurements = new MeasurementSearchCriteria.LastNMeasurements(QdbConfiguration.Configuration.InitialLastMeasurementSearchCriteria)
         };

      // Services
      private readonly Report _Report;
      private readonly FavoriteManager _FavoriteManager;
      private readonly Qdb.Controls.QdbSelectionControlSettings _SelectionControlSettings;
      private readonly Qdb.InspectionPlanService.DataProviderInspectionPlanService _InspectionPlanService;
      private readonly MeasurementSearchCriteria.SearchCriteriaManager _SearchCriteriaManager;
      private readonly DataBindingService.CachingDataBindingService _DataBindingService;
      private readonly MeasurementService.IMeasurementService _MeasurementService;
      private readonly Qdb.InspectionPlanService.ISettingsService _SettingsService;
      private readonly MeasurementService.IEditMeasurementService _EditMeasurementService;
      private readonly Qdb.InspectionPlanService.IRawDataService _RawDataService;
      private readonly PlotData.PlotDataService _PlotDataService;
      private readonly Qdb.CategorySelectionService.ICategorySelectionService _CategorySelectionService;
      private readonly IDataBindingRepairer _DataBindingRepairer;
      private readonly MeasurementService.MeasurementRepository _MeasurementRepository;
      private readonly MeasurementService.IMeasurementStore _MeasurementStore;
      private readonly PageStatus.IPageStatusCalculationService _PageStatusCalculationService;

      /// <summary>
      /// Not readonly because deserialising "InspectionPlanModel" (when it yields settings) or
      /// "PiWebSettings" replaces it. The relaying settings service reads this field through a
      /// lambda at call time, so the services that hold _SettingsService pick up the replacement
      /// without being rebuilt.
      /// </summary>
      private Qdb.InspectionPlanService.DataProviderInspectionPlanModelBasedSettingsService
         _UnderlyingSettingsService;

      /// <summary>
      /// Null until BeginDeserialization creates it, and it is used by Deserialize and
      /// EndSearchCriteriaDeserialization.
      /// </summary>
      private MeasurementSearchCriteria.SearchCriteriaCompatibilitySerializer _SearchCriteriaSerializer;

      #endregion

      #region Constructor

      public DataProviderFactory(Report report)
      {
         // Checked first because the following lines dereference report.Context.
         _Report = report ?? throw new ArgumentNullException(nameof(report));
         _FavoriteManager = new FavoriteManager();
         _SelectionControlSettings = new Qdb.Controls.QdbSelectionControlSettings();
         _InspectionPlanService = new Qdb.InspectionPlanService.DataProviderInspectionPlanService(report.Context.QualityDatabaseFactory);
         // Starts with null settings, which a later deserialisation may replace.
         _UnderlyingSettingsService =
            new Qdb.InspectionPlanService.DataProviderInspectionPlanModelBasedSettingsService(_InspectionPlanService.BaseModel, null);
         _SettingsService = new Qdb.InspectionPlanService.RelayingSettingsService(() => _UnderlyingSettingsService);
         var store = new MeasurementSearchCriteria.StructuredSearchCriteriaStore(
            new MeasurementSearchCriteria.SearchCriterion(DefaultSearchCriteria),
            new MeasurementSearchCriteria.ReportBasedSearchCriteriaValidator(_Report));
         var strategyDependencies = new SearchCriteriaDependencies(_Report, _SelectionControlSettings);
         _SearchCriteriaManager = new MeasurementSearchCriteria.SearchCriteriaManager(store, strategyDependencies);
         // Both lambdas capture this and read the fields when they are invoked.
         // _MeasurementService is not assigned until further down, so the second lambda must not
         // run before the constructor completes.
         var dataBindingServiceDependencies = new DataBindingService.RelayDataBindingServiceDependencies(
            selector => _SearchCriteriaManager.GetResultingSearchCriteria(selector).ShowDeviationsSettings,
            (selector, filter) => _MeasurementService.GetFilteredMeasurements(selector, filter, null));
         var relatedDataBindingProvider =
            new DataBindingService.ReportBasedRelatedDataBindingProvider(_Report);
         var dataBindingService =
            new DataBindingService.DataBindingService(
                  _InspectionPlanService,
                  _SettingsService,
                  dataBindingServiceDependencies,
                  relatedDataBindingProvider);
         // Caching wrapper; the event handlers below call ClearCache on it whenever its inputs may
         // have changed.
         _DataBindingService = new DataBindingService.CachingDataBindingService(dataBindingService);
         // _EditMeasurementService is assigned below, so the selected-UUID lambda is likewise only
         // valid after construction.
         var measurementServiceDependencies =
            new MeasurementServiceDependencies(
               _DataBindingService,
               () => _EditMeasurementService.SelectedMeasurementUuids);
         var uuidFetcher = new ReportBasedUuidFetcher(_Report, _SearchCriteriaManager);
         _MeasurementStore = new MeasurementService.MeasurementStore(_InspectionPlanService, _Report.Context.QualityDatabaseFactory);
         _MeasurementRepository = new MeasurementService.MeasurementRepository(
            _Report,
            _Report.Context.QualityDatabaseFactory,
            _InspectionPlanService,
            _MeasurementStore,
            _SearchCriteriaManager,
            uuidFetcher);
         _MeasurementService = new MeasurementService.MeasurementService(
            measurementServiceDependencies,
            _SearchCriteriaManager,
            _MeasurementRepository);
         // DataBindingInformationForPagesHandler goes through the report's DataProvider each time
         // it is called, not through a value captured here.
         var measurementDependencies =
            new EditMeasurementServiceDependencies(
               _MeasurementRepository,
               DataBindingInformationForPagesHandler);
         _EditMeasurementService = new MeasurementService.EditMeasurementService(
            _MeasurementStore,
            _InspectionPlanService,
            _SearchCriteriaManager,
            _MeasurementService,
            _DataBindingService,
            measurementDependencies);
         // The caching category service wraps the plain one and also gets the measurement service
         // and search criteria manager.
         _CategorySelectionService =
            new Qdb.CategorySelectionService.CachingCategorySelectionService(
               _MeasurementService,
               _SearchCriteriaManager,
               new Qdb.CategorySelectionService.CategorySelectionService(
                  _MeasurementService,
                  _InspectionPlanService,
                  _SearchCriteriaManager));
         // The repairer receives its own dependency adapter (the nested class below) rather than
         // the individual services.
         _DataBindingRepairer = new DataBindingRepairer(
            new DataBindingRepairerDependencies(report, _InspectionPlanService, _SearchCriteriaManager, _SettingsService));
         _PageStatusCalculationService = new PageStatus.PageStatusCalculationService(
            _SearchCriteriaManager,
            _InspectionPlanService,
            _SettingsService,
            _MeasurementService);
         // The interning wrapper sits over a raw data service that reads the inspection plan
         // model.
         _RawDataService = new Qdb.InspectionPlanService.InterningRawDataService(
            new Qdb.InspectionPlanService.InspectionPlanModelBasedRawDataService(_InspectionPlanService.InspectionPlanModel));
         _PlotDataService = new PlotData.PlotDataService(
            _InspectionPlanService,
            _DataBindingService,
            _SearchCriteriaManager,
            _MeasurementService,
            _SettingsService);

         // Wire up events
         _InspectionPlanService.Changed += InspectionPlanModel_Changed;
         _InspectionPlanService.ItemsChanged += InspectionPlanModel_ItemsChanged;
         _InspectionPlanService.ConnectionStateChanged += InspectionPlanModel_ConnectionStateChanged;
         _MeasurementService.MeasurementValuesChanged += MeasurementService_MeasurementValuesChanged;
         // Report updates start by dropping cached data for the pages being refreshed (see
         // Report_UpdateDataStarted).
         _Report.UpdateDataStarted += Report_UpdateDataStarted;
      }

      #endregion

      #region Event handling

      /// <summary>
      /// Clears the whole data binding cache but only the plot data of the pages named in the
      /// event.
      /// </summary>
      private void Report_UpdateDataStarted(object sender, UpdateDataEventArgs e)
      {
         _DataBindingService.ClearCache();
         // Each page becomes a selector with a null AmsID. RemoveCachedPlotData reads only PageID,
         // so the AmsID has no effect there.
         RemoveCachedPlotData(e.Pages.Select(page => MeasurementSearchCriteria.SearchCriteriaSelector.Create(page, default(MeasurementSearchCriteria.AmsID?))).ToArray());
      }

      /// <summary>
      /// A null e.Selectors becomes null through ?.ToArray(), which makes RemoveCachedPlotData
      /// clear the whole plot cache. Page status is recalculated only when the request mode is
      /// Update.
      /// </summary>
      private void MeasurementService_MeasurementValuesChanged(object sender, MeasurementService.MeasurementValuesChangedEventArgs e)
      {
         RemoveCachedPlotData(e.Selectors?.ToArray());
         _DataBindingService.ClearCache();

         if (e.RequestDataMode == RequestDataMode.Update)
         {
            // The status calculation is handed to the report's synchronization context instead of
            // running on whatever thread raised the event.
            _Report.SynchronizationContext.Send(() => CalculatePageStatus(e.Selectors, e.PageDataBindingInformation));
         }
      }

      /// <summary>
      /// With null or empty selectors, every report page is mapped to its base page and
      /// de-duplicated. Otherwise master page selectors are skipped, each remaining PageID is
      /// looked up, missing pages are dropped by FilterNull, and duplicates are removed. Example:
      /// selectors (A, no AmsID), (A, AmsID 2) and (master) give the single page A.
      /// </summary>
      private void CalculatePageStatus(
         IReadOnlyCollection<MeasurementSearchCriteria.SearchCriteriaSelector> selectors,
         IDictionary<MeasurementSearchCriteria.SearchCriteriaSelector, DataBinding.PageDataBindingInformation> pageDataBindingInformation)
      {
         var pages =
            selectors.IsNullOrEmpty()
               ? _Report.Pages.Select(page => page.GetBasePage()).Distinct().ToArray()
               : selectors.Where(s => s.PageID != _Report.MasterPage.ID).Select(s => _Report.Pages[s.PageID]).FilterNull().Distinct().ToArray();

         // Turns the event's binding information into a lookup keyed by PageID and AmsID for the
         // status service. Assigning through the indexer means that if two selectors map to the
         // same key, the later one wins instead of throwing.
         var cache = new Dictionary<PageStatus.PageStatusCacheKey, DataBinding.PageDataBindingInformation>();

         if (pageDataBindingInformation != null)
         {
            foreach ((var selector, var information) in pageDataBindingInformation)
            {
               cache[PageStatus.PageStatusCacheKey.Create(selector.PageID, selector.AmsID)] = information;
            }
         }

         _PageStatusCalculationService.ApplyPageStatusToPages(pages, cache);
      }

      /// <summary>
      /// Null selectors clear the whole plot cache. Otherwise the entries for the given pages are
      /// removed, along with those of every page generated from them.
      /// </summary>
      private void RemoveCachedPlotData(MeasurementSearchCriteria.SearchCriteriaSelector[] selectors)
      {
         if (selectors is null)
         {
            _PlotDataService.ClearCache();
            return;
         }

         // Several selectors can share a page (different AmsIDs), hence Distinct.
         PageID[] pageIds = selectors.Select(p => p.PageID).Distinct().ToArray();
         // For each page ID, the page generator's generated pages are collected, de-duplicated,
         // and reduced to their IDs. The query is lazy and runs only when RemoveFromCache
         // enumerates it.
         var basePages = pageIds.SelectMany(pageId => _Report.PageGenerator.GetGeneratedPages(_Report.Pages[pageId])).Distinct().Select(p => p.ID);

         _PlotDataService.RemoveFromCache(pageIds);
         _PlotDataService.RemoveFromCache(basePages);
      }

      /// <summary>
      /// Any change to the inspection plan model drops all cached plot data and data bindings.
      /// </summary>
      private void InspectionPlanModel_Changed(object sender, EventArgs e)
      {
         _PlotDataService.ClearCache();
         _DataBindingService.ClearCache();
      }

      /// <summary>
      /// Same handling as Changed: both caches are cleared completely.
      /// </summary>
      private void InspectionPlanModel_ItemsChanged(object sender, EventArgs e)
      {
         _PlotDataService.ClearCache();
         _DataBindingService.ClearCache();
      }

      /// <summary>
      /// Additionally empties the measurement repository, so measurements loaded under the previous
      /// connection state are not kept.
      /// </summary>
      private void InspectionPlanModel_ConnectionStateChanged(object sender, EventArgs e)
      {
         _PlotDataService.ClearCache();
         _MeasurementRepository.Clear();
         _DataBindingService.ClearCache();
      }

      #endregion

      #region Create data provider

      /// <summary>
      /// Passed to EditMeasurementServiceDependencies. It asks the report's current DataProvider
      /// for binding information in Update mode.
      /// </summary>
      private IDictionary<MeasurementSearchCriteria.SearchCriteriaSelector, DataBinding.PageDataBindingInformation>
         DataBindingInformationForPagesHandler(Page[] pages) => _Report.DataProvider.GetDataBindingInformationForPages(pages, RequestDataMode.Update);

      /// <summary>
      /// Registration comes first so the container already holds these services when it is passed
      /// to CreateAssetProviders. The inspection plan service is registered under its concrete type
      /// and two interfaces. The returned provider shares the same service instances, so the cache
      /// clearing in this class's handlers affects it directly.
      /// </summary>
      public DataProvider CreateDataProvider(SimpleSingletonInstanceContainer container)
      {
         var context = _Report.Context;
         container.RegisterService(_InspectionPlanService);
         container.RegisterService<Qdb.InspectionPlanService.IInspectionPlanService>(_InspectionPlanService);
         container.RegisterService<Qdb.InspectionPlanService.IInspectionPlanLookupService>(_InspectionPlanService);
         container.RegisterService<DataBindingService.IDataBindingService>(_DataBindingService);
         container.RegisterService(_SettingsService);
         container.RegisterService(_MeasurementService);
         container.RegisterService(_EditMeasurementService);
         container.RegisterService<PlotData.IPlotDataService>(_PlotDataService);
         container.RegisterService(_RawDataService);
         container.RegisterService<MeasurementSearchCriteria.ISearchCriteriaManager>(_SearchCriteriaManager);
         container.RegisterService(_CategorySelectionService);
         container.RegisterService(_MeasurementStore);
         container.RegisterService(_DataBindingRepairer);
         var assetProviders = context.AssetProviderFactory.CreateAssetProviders(container);

         var invalidationService = new ReportBasedElementInvalidationService(_Report);
         return new DataProvider(
            _Report,
            context.DatabaseFileHandling,
            context.QualityDatabaseFactory,
            _SettingsService,
            assetProviders,
            _DataBindingService,
            _MeasurementService,
            _EditMeasurementService,
            _SearchCriteriaManager,
            _MeasurementRepository,
            _MeasurementStore,
            _PlotDataService,
            _CategorySelectionService,
            _InspectionPlanService,
            invalidationService,
            _RawDataService,
            _FavoriteManager,
            _DataBindingRepairer,
            _SelectionControlSettings);
      }

      #endregion

      #region Un/Serialization

      /// <summary>
      /// A fresh serializer for each load, which collects the search criteria nodes that
      /// Deserialize does not handle itself.
      /// </summary>
      void BeginSearchCriteriaDeserialization(Version version)
      {
         _SearchCriteriaSerializer = new MeasurementSearchCriteria.SearchCriteriaCompatibilitySerializer(_Report);
         _SearchCriteriaSerializer.BeginDeserialization(version);
      }

      /// <summary>
      /// Requires BeginSearchCriteriaDeserialization to have run. In global-only mode the per-page
      /// criteria are discarded before the new store replaces the manager's current one.
      /// </summary>
      void EndSearchCriteriaDeserialization(Version version)
      {
         _SearchCriteriaSerializer.EndDeserialization(version);
         MeasurementSearchCriteria.ISearchCriteriaStore store = _SearchCriteriaSerializer.ToStore();
         if (_SelectionControlSettings.SearchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode
                .UseGlobalSearchCriteriaOnly)
         {
            store.ClearPerPageSearchCriteria();
         }

         _SearchCriteriaManager.ReplaceStore(store);
      }

      // IExtendedSerializable

      public void Serialize(IWritableNode node)
      {
         // The nodes are written in a fixed order. Deserialize matches them by name, but the order
         // decides which settings win (see the "InspectionPlanModel" case).
         node.PushNode("InspectionPlanModel");
         _InspectionPlanService.BaseModel.Serialize(node);
         node.PopNode();

         node.PushNode("OverlayModel");
         _InspectionPlanService.InspectionPlanModel.OverlayModel.Serialize(node);
         node.PopNode();

         // Optional nodes are omitted when null. BeginDeserialization resets the comparer to null,
         // so a report without that node loads with no comparer.
         if (_InspectionPlanService.InspectionPlanFilter != null)
         {
            node.PushNode("InspectionPlanFilter");
            _InspectionPlanService.InspectionPlanFilter.Serialize(node);
            node.PopNode();
         }

         if (_InspectionPlanService.DefaultInspectionPlanComparer != null)
         {
            node.PushNode("DefaultInspectionPlanComparer");
            _InspectionPlanService.DefaultInspectionPlanComparer.Serialize(node);
            node.PopNode();
         }

         _FavoriteManager.Serialize(node);

         var store = _SearchCriteriaManager.SearchCriteriaStore;

         // Search criteria
         // Use the old serializer format for now as we must not break compatibility with old report versions
         new MeasurementSearchCriteria.SearchCriteriaCompatibilitySerializer(_Report).Serialize(store, node);
         // The manager's state is saved after the criteria have been written.
         _SearchCriteriaManager.SaveState();

         node.PushNode("SelectionControlSettings");
         SerializationHelpers.Serialize(node, _SelectionControlSettings);
         node.PopNode();

         node.WriteBooleanElement("UserCanChangePrimaryMeasurementKey",
            _Report.DataProvider.UserCanChangePrimaryMeasurementKey);
         // Written only when set. BeginDeserialization resets the key to null, so a missing node
         // reads back as null.
         if (_Report.DataProvider.LayoutElementsAttributeKey.HasValue)
         {
            node.WriteIntegerElement("LayoutElementsAttributeKey",
               _Report.DataProvider.LayoutElementsAttributeKey.Value);
         }

         node.WriteBooleanElement("HighlightCurrentMeasurement",
            _EditMeasurementService.HighlightCurrentMeasurement);
         // Settings are stored as a JSON string using Newtonsoft.Json and read back with the
         // matching DeserializeObject call.
         node.WriteStringElement("PiWebSettings",
            Newtonsoft.Json.JsonConvert.SerializeObject(_SettingsService.PiWebSettings));
      }

      /// <summary>
      /// Returns true for the node names handled here. Any other node is passed to the search
      /// criteria serializer, which must already exist from BeginDeserialization.
      /// </summary>
      public bool Deserialize(IReadableNode node)
      {
         switch (node.Name)
         {
            case "Connection":
               // Only the first "DatabaseConnection" child is used; any further ones are ignored.
               _InspectionPlanService.BaseModel.OnlineModel.SetConnection(
                  DatabaseConnectionSerializer.Deserialize(
                     node.ReadNodes("DatabaseConnection").FirstOrDefault()));
               return true;
            case "FavoriteSearchCriterias":
               _FavoriteManager.Deserialize(node);
               return true;
            case "DefaultInspectionPlanComparer":
               // A new comparer is created and then filled from the node, replacing any earlier
               // one.
               _InspectionPlanService.DefaultInspectionPlanComparer = new InspectionPlanEntityComparer();
               node.Deserialize(_InspectionPlanService.DefaultInspectionPlanComparer);
               return true;
            case "InspectionPlanFilter":
               var filter = new Qdb.InspectionPlan.Filter.Filter();
               node.Deserialize(filter);
               _InspectionPlanService.InspectionPlanFilter = filter;
               return true;
            case "AuditConfiguration":
               // The type is resolved from a string at run time, instantiated through Activator,
               // and filled from the node. AddOrUpdate stores it in the report's user data, with
               // later nodes overwriting earlier ones.
               ISerializable auditConfiguration = (ISerializable) Activator.CreateInstance(String2Type.StringToType("Elements:Zenlelio.WELVIREL.NGPS.Element.Audit.AuditConfiguration"));
               node.Deserialize(auditConfiguration);
               _Report.UserData.AddOrUpdate("AuditConfiguration", key => auditConfiguration,
                  (key, previousValue) => auditConfiguration);
               return true;
            case "InspectionPlanModel":
               // When the base model yields settings, the settings service is rebuilt over it. The
               // "PiWebSettings" case also rebuilds it, and whichever node comes last wins.
               // Serialize writes "PiWebSettings" last, so for reports it wrote, the JSON settings
               // take precedence.
               _InspectionPlanService.BaseModel.Deserialize(node, out PiWebSettings settings);
               if (settings != null)
               {
                  _UnderlyingSettingsService =
                     new Qdb.InspectionPlanService.DataProviderInspectionPlanModelBasedSettingsService(
                        _InspectionPlanService.BaseModel, settings);
               }

               return true;
            case "OverlayModel":
               _InspectionPlanService.InspectionPlanModel.OverlayModel.Deserialize(node);
               return true;
            case "SelectionControlSettings":
               node.Deserialize(_SelectionControlSettings);
               return true;
            case "UserCanChangePrimaryMeasurementKey":
               _Report.DataProvider.UserCanChangePrimaryMeasurementKey = node.ReadBooleanElement();
               return true;
            case "LayoutElementsAttributeKey":
               _Report.DataProvider.LayoutElementsAttributeKey =
                  node.IsEmpty ? null : (ushort?) node.ReadIntegerElement();
               return true;
            case "HighlightCurrentMeasurement":
               _EditMeasurementService.HighlightCurrentMeasurement = node.ReadBooleanElement();
               return true;
            case "PiWebSettings":
               _UnderlyingSettingsService =
                  new Qdb.InspectionPlanService.DataProviderInspectionPlanModelBasedSettingsService(
                     _InspectionPlanService.BaseModel,
                     Newtonsoft.Json.JsonConvert.DeserializeObject<PiWebSettings>(node.ReadStringElement()));
               return true;
         }

         return _SearchCriteriaSerializer.Deserialize(node);
      }

      /// <summary>
      /// Resets values whose nodes may be absent from the report, so that values from a previous
      /// load do not survive.
      /// </summary>
      public void BeginDeserialization(Version version)
      {
         BeginSearchCriteriaDeserialization(version);
         _Report.DataProvider.LayoutElementsAttributeKey = null;
         _InspectionPlanService.DefaultInspectionPlanComparer = null;
         _InspectionPlanService.InspectionPlanModel.OverlayModel.Clear();
      }

      public void EndDeserialization(Version version)
      {
         EndSearchCriteriaDeserialization(version);
      }

      #endregion

      #region Nested Type: DataBindingRepairerDependencies

      /// <summary>
      /// Adapts the report and the data services to what the data binding repairer needs.
      /// </summary>
      private class DataBindingRepairerDependencies : IDataBindingRepairerDependencies
      {
         #region Fields

         private readonly Report _Report;
         private readonly Qdb.InspectionPlanService.DataProviderInspectionPlanService _InspectionPlanService;
         private readonly MeasurementSearchCriteria.ISearchCriteriaManager _SearchCriteriaManager;

         #endregion

         #region Constructor

         public DataBindingRepairerDependencies(
            Report report,
            Qdb.InspectionPlanService.DataProviderInspectionPlanService inspectionPlanService,
            MeasurementSearchCriteria.ISearchCriteriaManager searchCriteriaManager,
            Qdb.InspectionPlanService.ISettingsService settingsService)
         {
            // The settings service is only passed on to the converter, so it is checked here
            // before the other arguments.
            if (settingsService == null)
            {
               throw new ArgumentNullException(nameof(settingsService));
            }

            _Report = report ?? throw new ArgumentNullException(nameof(report));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            // The resolver and the configuration lambda are read each time they are used, so a
            // service container or configuration assigned after construction is still picked up.
            DataBindingConverter = new DataBinding.DataBindingConverter(
               new RelayInstanceResolver(() => _Report.ServiceContainer.InstanceResolver),
               () => _InspectionPlanService.Configuration,
               settingsService);
         }

         #endregion

         #region IDataBindingRepairerDependencies Members

         public Version CurrentReportVersion => _Report.Version;

         /// <summary>
         /// Throws InvalidCastException if the model is not an AbstractInspectionPlanModel.
         /// </summary>
         public bool IsConnectedToDatabase => ((AbstractInspectionPlanModel) _InspectionPlanService.InspectionPlanModel).IsConnected;

         public bool IsDeserializing => _Report.IsDeserializing;

         public DataBinding.DataBindingConverter DataBindingConverter { get; }

         public IInspectionPlanEntity GetEntity(Guid uuid) => _InspectionPlanService.GetEntity(uuid);

         public IInspectionPlanEntity GetEntity(PathInformation path) => _InspectionPlanService.GetEntity(path);

         /// <summary>
         /// Turns AutoFetch off so the lookup uses only data already present. The previous value,
         /// rather than true, is restored in finally, so nested calls and exceptions leave the
         /// outer setting intact.
         /// </summary>
         public IInspectionPlanEntity GetOfflineEntity(Guid uuid)
         {
            bool autoFetchEnabled = _InspectionPlanService.BaseModel.OnlineModel.AutoFetch;
            _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = false;

            try
            {
               return _InspectionPlanService.GetEntity(uuid);
            }
            finally
            {
               _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = autoFetchEnabled;
            }
         }

         /// <summary>
         /// Same temporary AutoFetch switch as the UUID overload, for path lookups.
         /// </summary>
         public IInspectionPlanEntity GetOfflineEntity(PathInformation path)
         {
            bool autoFetchEnabled = _InspectionPlanService.BaseModel.OnlineModel.AutoFetch;
            _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = false;

            try
            {
               return _InspectionPlanService.GetEntity(path);
            }
            finally
            {
               _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = autoFetchEnabled;
            }
         }

         /// <summary>
         /// A selector counts as valid when the search criteria manager finds an AMS layer for it.
         /// </summary>
         public bool IsValidAmsID(MeasurementSearchCriteria.SearchCriteriaSelector searchCriteriaSelector) =>
            _SearchCriteriaManager.GetAmsLayer(searchCriteriaSelector) != null;

         #endregion
      }

      #endregion

      #region Nested Type: RelayInstanceResolver

      /// <summary>
      /// Delegates each Resolve call to whatever resolver the handler returns at that moment, so
      /// the resolver can be swapped after this object is created.
      /// </summary>
      private class RelayInstanceResolver : IInstanceResolver
      {
         #region Fields

         private readonly Func<IInstanceResolver> _InstanceResolverHandler;

         #endregion

         #region Constructor

         public RelayInstanceResolver(Func<IInstanceResolver> instanceResolverHandler)
         {
            _InstanceResolverHandler = instanceResolverHandler;
         }

         #endregion

         #region IInstanceResolver Members

         public object Resolve(Type type) => _InstanceResolverHandler().Resolve(type);

         public T Resolve<T>() => _InstanceResolverHandler().Resolve<T>();

         #endregion
      }

      #endregion
   }
}
