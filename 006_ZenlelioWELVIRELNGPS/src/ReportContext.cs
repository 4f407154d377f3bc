/*
 * Bundles a report's dispatcher and service factories, and later registers them into a report's
 * service container. Instances are immutable: each With overload returns a new context that copies
 * the other members and swaps one service. The static factory methods fill every service slot with
 * do-nothing implementations, so only a dispatcher is needed.
 */
using System;
using System.Windows.Threading;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.TooltipHighlightingService;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS;

public class ReportContext
{
    public ReportContext(Dispatcher dispatcher, IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, IRawDataAssetProviderFactory assetProviderFactory, IGaugeServiceFactory gaugeServiceFactory)
    {
        // Every dependency is required; a null argument, including one passed to a With overload,
        // throws ArgumentNullException.
        Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
        QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
        AssetProviderFactory = assetProviderFactory ?? throw new ArgumentNullException(nameof(assetProviderFactory));
        GaugeServiceFactory = gaugeServiceFactory ?? throw new ArgumentNullException(nameof(gaugeServiceFactory));
        // The highlighting service is created per instance, so a context returned by With holds a
        // new service, not the one from the context it was copied from.
        TooltipHighlightingService = new TooltipHighlightingService.TooltipHighlightingService();
    }

    public IRawDataAssetProviderFactory AssetProviderFactory { get; }
    public IGaugeServiceFactory GaugeServiceFactory { get; }
    public Dispatcher Dispatcher { get; }
    public IDatabaseFileHandling DatabaseFileHandling { get; }
    public IQualityDatabaseFactory QualityDatabaseFactory { get; }
    public ITooltipHighlightingService TooltipHighlightingService { get; }

    public static ReportContext CreateForCurrentDispatcher()
    {
        return new ReportContext(Dispatcher.CurrentDispatcher, NullDatabaseFileHandling.Instance, NullQualityDatabaseFactory.Instance, new NullAssetProviderFactory(), new NullGaugeServiceFactory());
    }

    public static ReportContext CreateForDispatcher(Dispatcher dispatcher)
    {
        return new ReportContext(dispatcher, NullDatabaseFileHandling.Instance, NullQualityDatabaseFactory.Instance, new NullAssetProviderFactory(), new NullGaugeServiceFactory());
    }

    public ReportContext With(IDatabaseFileHandling databaseFileHandling)
    {
        return new ReportContext(Dispatcher, databaseFileHandling, QualityDatabaseFactory, AssetProviderFactory, GaugeServiceFactory);
    }

    public ReportContext With(IQualityDatabaseFactory qualityDatabaseFactory)
    {
        return new ReportContext(Dispatcher, DatabaseFileHandling, qualityDatabaseFactory, AssetProviderFactory, GaugeServiceFactory);
    }

    /// <summary>
    /// Registers the database and tooltip services directly, then lets the asset and gauge
    /// factories add their own registrations; report is passed only to the gauge factory.
    /// </summary>
    internal void RegisterService(Report report, SimpleSingletonInstanceContainer container)
    {
        container.RegisterService(QualityDatabaseFactory);
        container.RegisterService(DatabaseFileHandling);
        container.RegisterService<ITooltipHighlightingService>(TooltipHighlightingService);
        container.RegisterSingleton<ITooltipProviderFactory, TooltipProviderFactory>();
        AssetProviderFactory.RegisterAssetProvider(container);
        GaugeServiceFactory.RegisterService(report, container);
    }

    /// <summary>
    /// Asset provider factory that registers nothing and creates no providers.
    /// </summary>
    private readonly struct NullAssetProviderFactory : IRawDataAssetProviderFactory
    {
        public void RegisterAssetProvider(SimpleSingletonInstanceContainer container)
        {
        }

        public IRawDataAssetProvider[] CreateAssetProviders(IContainer container)
        {
            // Array.Empty returns a shared zero-length array, so no new array is allocated per
            // call.
            return Array.Empty<IRawDataAssetProvider>();
        }
    }

    /// <summary>
    /// Gauge factory that registers nothing; as a readonly struct it is boxed when stored in the
    /// interface-typed property.
    /// </summary>
    private readonly struct NullGaugeServiceFactory : IGaugeServiceFactory
    {
        public void RegisterService(Report report, SimpleSingletonInstanceContainer container)
        {
        }
    }
}
