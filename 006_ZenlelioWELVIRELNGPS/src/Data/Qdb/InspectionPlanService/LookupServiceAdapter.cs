/*
 * Exposes an AbstractInspectionPlanModel through the lookup service and raw data service
 * interfaces by way of two extension methods. Each method returns a private struct that holds a
 * single reference, either the model or its RawDataModel, and forwards every call to it. Neither
 * struct has other state. Both constructors throw ArgumentNullException when given null, so a
 * model without a RawDataModel cannot produce a raw data service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;
    /// <summary>
    /// Provides generic implementations for legacy naming scheme.
    /// </summary>
    public static class LookupServiceAdapter
    {
        /// <summary>
        /// The struct is returned boxed as the interface. A null model is rejected by the struct's
        /// constructor.
        /// </summary>
        public static IInspectionPlanLookupService CreateLookupService(this AbstractInspectionPlanModel model) => new InspectionPlanModelLookupService(model);

        /// <summary>
        /// RawDataModel is read once, here. The service keeps that instance even if the property
        /// later returns a different one.
        /// </summary>
        public static IRawDataService CreateRawDataService(this AbstractInspectionPlanModel model) => new InspectionPlanModelRawDataService(model.RawDataModel);

        private struct InspectionPlanModelLookupService : IInspectionPlanLookupService
        {
            /// <summary>
            /// This is the only state the struct holds. All of its members below read through this
            /// reference on every call.
            /// </summary>
            private readonly AbstractInspectionPlanModel _Model;

            public InspectionPlanModelLookupService(AbstractInspectionPlanModel model)
            {
                _Model = model ?? throw new ArgumentNullException(nameof(model));
            }

            public Configuration Configuration => _Model.Configuration;

            public CatalogCollection Catalogs => _Model.Catalogs;

            public InspectionPlanEntityComparer Comparer => _Model.Comparer;

            /// <summary>
            /// This always returns the shared default comparer, whatever the model's own Comparer
            /// above is set to.
            /// </summary>
            public InspectionPlanEntityComparer DefaultInspectionPlanComparer => InspectionPlanEntityComparer.Default;

            public IInspectionPlanEntity GetEntity(PathInformation path) => _Model[path];

            public IInspectionPlanEntity GetEntity(PathInformation path, DateTime date) => _Model[path, date];

            /// <summary>
            /// The sorted flag is passed through unchanged, so the model alone decides the order.
            /// </summary>
            public IInspectionPlanEntity[] GetChildren(PathInformation path, bool sorted) => _Model.GetChildren(path, sorted);

            public IInspectionPlanEntity GetEntity(Guid uuid) => _Model[uuid];

            public IInspectionPlanEntity GetEntity(Guid uuid, DateTime date) => _Model[uuid, date];

            public InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath) => _Model.HasChildren(parentPath);
        }

        private struct InspectionPlanModelRawDataService : IRawDataService
        {
            private readonly RawDataModel _Model;

            public InspectionPlanModelRawDataService(RawDataModel model)
            {
                _Model = model ?? throw new ArgumentNullException(nameof(model));
            }

            public Task<byte[]> GetRawDataThumbnail(RawDataInformation info, CancellationToken cancellationToken = default)
                => _Model.GetRawDataThumbnailAsync(info, cancellationToken);

            /// <summary>
            /// The single item is wrapped in a one-element array for the batch write. No
            /// cancellation token is passed to it.
            /// </summary>
            public Task WriteRawData(RawData rawData)
                => _Model.WriteRawDataAsync(new[] { rawData });

            /// <summary>
            /// Both GetRawDataInfo overloads pass true as the second argument, so callers of this
            /// service cannot change that option.
            /// </summary>
            public Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity entity, CancellationToken cancellationToken = default)
                => _Model.GetRawDataInfoAsync(entity, true, cancellationToken);

            public Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity[] entities, CancellationToken cancellationToken = default)
                => _Model.GetRawDataInfoAsync(entities, true, cancellationToken);

            public Task<RawData> GetRawData(RawDataInformation info, CancellationToken cancellationToken = default)
                => _Model.GetRawDataAsync(info, cancellationToken);

            public Task<RawData[]> GetRawData(RawDataInformation[] infos, CancellationToken cancellationToken = default)
                => _Model.GetRawDataAsync(infos, cancellationToken);
        }
    }
}
