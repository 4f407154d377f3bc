/*
 * Presents an inspection plan that combines a live data provider model with an offline model
 * behind one service, and passes its lookups, comparer settings and change events through. The
 * constructor builds the base model, wraps it with the offline model in a
 * CombinedInspectionPlanModel and subscribes to that model's three events, which the service then
 * raises again as its own. A small adapter exposes any inspection plan model's RawDataModel as an
 * IRawDataService. The static extensions walk the plan tree through a lookup service: they list
 * children and leaf entries, climb from characteristics to their parent part, repair paths with
 * wrong element types, and follow the formulas of calculated characteristics to dependent
 * characteristics and their CAD points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

    /// <summary>
    /// Serves both interfaces from the one combined model, but keeps BaseModel as well because
    /// IsConnected reads the connection state from the base model alone.
    /// </summary>
    public class DataProviderInspectionPlanService : IInspectionPlanService, IInspectionPlanLookupService
    {
        #region Constructor

        public DataProviderInspectionPlanService(IQualityDatabaseFactory qualityDatabaseFactory)
        {
            // The base model must exist first because it becomes the first model inside the
            // combined model, and the offline model is built from the same factory.
            BaseModel = new DataProviderInspectionPlanModel(qualityDatabaseFactory);
            InspectionPlanModel = new CombinedInspectionPlanModel(BaseModel, new OfflineInspectionPlanModel(qualityDatabaseFactory, true), true);
            // Each handler raises the service's event with the original sender, so subscribers
            // receive the combined model, not this service, as sender.
            InspectionPlanModel.Changed += InspectionPlanModel_Changed;
            InspectionPlanModel.ItemsChanged += InspectionPlanModel_ItemsChanged;
            InspectionPlanModel.ConnectionStateChanged += InspectionPlanModel_ConnectionStateChanged;
        }

        #endregion

        #region Event handling

        private void InspectionPlanModel_ConnectionStateChanged(object sender, EventArgs e)
        {
            ConnectionStateChanged?.Invoke(sender, e);
        }

        private void InspectionPlanModel_Changed(object sender, EventArgs e)
        {
            Changed?.Invoke(sender, e);
        }

        private void InspectionPlanModel_ItemsChanged(object sender, EventArgs e)
        {
            ItemsChanged?.Invoke(sender, e);
        }

        #endregion

        #region Event

        public event EventHandler<EventArgs> ItemsChanged;

        public event EventHandler<EventArgs> Changed;

        public event EventHandler<EventArgs> ConnectionStateChanged;

        #endregion

        #region IInspectionPlanService Implementation

        public CombinedInspectionPlanModel InspectionPlanModel { get; }

        public Configuration Configuration => InspectionPlanModel.Configuration;

        public CatalogCollection Catalogs => InspectionPlanModel.Catalogs;

        public DataProviderInspectionPlanModel BaseModel { get; }

        public PiWeb.Connection.Models.DatabaseConnection Connection => InspectionPlanModel.Connection;

        /// <summary>
        /// Only the Online state counts as connected; every other state of the base model gives
        /// false, even when the offline model still supplies entities.
        /// </summary>
        public bool IsConnected => BaseModel.State == DataProviderInspectionPlanModelState.Online;

        public bool UseHistory
        {
            get => InspectionPlanModel.UseHistory;
            set => InspectionPlanModel.UseHistory = value;
        }

        public InspectionPlanEntityComparer Comparer
        {
            get => InspectionPlanModel.Comparer;
            set => InspectionPlanModel.Comparer = value;
        }
        /// <summary>
        /// The four GetEntity overloads only read the combined model's indexers, by path or by
        /// uuid, and optionally at a point in time; what comes back for an unknown path or uuid is
        /// up to that model.
        /// </summary>
        public IInspectionPlanEntity GetEntity(PathInformation path)
        {
            return InspectionPlanModel[path];
        }

        public IInspectionPlanEntity GetEntity(PathInformation path, DateTime time)
        {
            return InspectionPlanModel[path, time];
        }

        public IInspectionPlanEntity GetEntity(Guid uuid)
        {
            return this.InspectionPlanModel[uuid];
        }

        public IInspectionPlanEntity GetEntity(Guid uuid, DateTime time)
        {
            return this.InspectionPlanModel[uuid, time];
        }

        private InspectionPlanEntityComparer _DefaultInspectionPlanComparer;

        /// <summary>
        /// An equal value returns early, so no event fires. A new value is only stored in this
        /// field and is not handed to the combined model, whose Comparer is separate; ItemsChanged
        /// is raised with this service as sender so views can re-sort.
        /// </summary>
        public InspectionPlanEntityComparer DefaultInspectionPlanComparer
        {
            get => _DefaultInspectionPlanComparer;
            set
            {
                if (_DefaultInspectionPlanComparer == value)
                {
                    return;
                }

                _DefaultInspectionPlanComparer = value;
                InspectionPlanModel_ItemsChanged(this, EventArgs.Empty);
            }
        }

        public Filter InspectionPlanFilter { get; set; }

        public IInspectionPlanEntity[] GetChildren(PathInformation path, bool sorted)
        {
            return InspectionPlanModel.GetChildren(path, sorted);
        }

        public InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath)
        {
            return InspectionPlanModel.HasChildren(parentPath);
        }
        #endregion
    }

    /// <summary>
    /// Exposes a model's RawDataModel through IRawDataService; a null model is rejected at
    /// construction, so later calls can use _Model without checks.
    /// </summary>
    public class InspectionPlanModelBasedRawDataService : IRawDataService
    {
        private readonly AbstractInspectionPlanModel _Model;

        public InspectionPlanModelBasedRawDataService(AbstractInspectionPlanModel model)
        {
            _Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public Task<byte[]> GetRawDataThumbnail(RawDataInformation info, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _Model.RawDataModel.GetRawDataThumbnailAsync(info, cancellationToken);
        }

        /// <summary>
        /// The model writes in batches, so the single item is wrapped in a one-element array.
        /// </summary>
        public Task WriteRawData(RawData rawData)
        {
            return _Model.RawDataModel.WriteRawDataAsync(new[] { rawData });
        }

        public Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity entity, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _Model.RawDataModel.GetRawDataInfoAsync(entity, true, cancellationToken);
        }

        public Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity[] entities, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _Model.RawDataModel.GetRawDataInfoAsync(entities, true, cancellationToken);
        }

        public Task<RawData> GetRawData(RawDataInformation info, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _Model.RawDataModel.GetRawDataAsync(info, cancellationToken);
        }

        public Task<RawData[]> GetRawData(RawDataInformation[] infos, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _Model.RawDataModel.GetRawDataAsync(infos, cancellationToken);
        }
    }

    public static partial class InspectionPlanServiceExtensions
    {
        /// <summary>
        /// A service counts as having a connection whenever its Connection object is not null,
        /// regardless of whether it is online.
        /// </summary>
        public static bool HasConnection(this IInspectionPlanService inspectionPlanService)
        {
            return inspectionPlanService.Connection != null;
        }

        /// <summary>
        /// Leaf entries are found by recursion. For each non-part child, if its own leaf search
        /// yields nothing, the child itself is the leaf. Example: characteristic A with
        /// sub-characteristics A1 and A2 yields A1 and A2 but not A, while a characteristic B with
        /// no children yields B. Parts are skipped, but because GetChildrenOf descends into parts,
        /// characteristics beneath sub-parts still come through.
        /// </summary>
        public static IEnumerable<IInspectionPlanEntity> GetLeafCharacteristicsOf(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity, bool sorted)
        {
            foreach (IInspectionPlanEntity entityChild in lookupService.GetChildrenOf(entity, false, sorted))
            {
                if (entityChild.Path.Type != InspectionPlanEntity.Part)
                {
                    bool hasChild = false;
                    foreach (IInspectionPlanEntity c in lookupService.GetLeafCharacteristicsOf(entityChild, sorted))
                    {
                        hasChild = true;
                        yield return c;
                    }
                    if (!hasChild)
                    {
                        yield return entityChild;
                    }
                }

            }
        }
        /// <summary>
        /// Yields a null entity as empty and lists each child before its descendants. Without deep,
        /// it still descends into parts and into children of the root path, but not into
        /// characteristics. The result is the whole subtree apart from nested characteristics.
        /// </summary>
        public static IEnumerable<IInspectionPlanEntity> GetChildrenOf(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity, bool deep, bool sorted)
        {
            if (entity == null)
            {
                yield break;
            }

            foreach (var childEntity in lookupService.GetChildren(entity.Path, sorted))
            {
                yield return childEntity;
                if (deep || childEntity.Type == InspectionPlanEntity.Part || childEntity.Path.IsRoot)
                {
                    foreach (IInspectionPlanEntity grandChild in lookupService.GetChildrenOf(childEntity, deep, sorted))
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        /// <summary>
        /// Climbs while the entity is a characteristic. It prefers the in-memory Parent of an
        /// InspectionPlanModelItem and otherwise looks up the parent path. A part is returned
        /// unchanged. The result is null for null input or when the chain breaks.
        /// </summary>
        public static IInspectionPlanEntity GetParentPart(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity)
        {
            IInspectionPlanEntity result = entity;
            while (result != null && result.Type == InspectionPlanEntity.Characteristic)
            {
                result = (result as InspectionPlanModelItem)?.Parent ?? lookupService.GetEntity(result.Path.ParentPath);
            }

            return result;
        }

        /// <summary>
        /// One shared instance avoids allocating for every empty result, so writing into the
        /// returned array would affect every caller that gets it.
        /// </summary>
        private static readonly IInspectionPlanEntity[] EmptyEntityList = new IInspectionPlanEntity[0];

        /// <summary>
        /// A null sequence throws. Collections of zero or one element take a shortcut. The
        /// one-element result holds whatever GetParentPart returns, which is null when no part is
        /// found.
        /// </summary>
        public static IInspectionPlanEntity[] GetParentParts(this IInspectionPlanLookupService lookupService, IEnumerable<IInspectionPlanEntity> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            if (entities is ICollection<IInspectionPlanEntity> entityCollection)
            {
                if (entityCollection.Count == 0)
                {
                    return EmptyEntityList;
                }
                if (entityCollection.Count == 1)
                {
                    return new IInspectionPlanEntity[]
                    {
                        lookupService.GetParentPart(entityCollection.First())
                    };
                }
            }

            // alreadyProcessed is shared across all entities so that no characteristic is climbed
            // twice. The result set removes duplicate parts. Example: C1 and C2 under part P. C1
            // marks C1 and P and returns P. C2 marks C2, reaches P and returns P again, so the set
            // still holds only P. A child C1a of C1 stops at the visited C1 and gives null.
            var alreadyProcessed = new HashSet<IInspectionPlanEntity>(InspectionPlanEntityEqualityComparer.Default);
            var result = new HashSet<IInspectionPlanEntity>(InspectionPlanEntityEqualityComparer.Default);

            foreach (IInspectionPlanEntity entity in entities)
            {
                if (alreadyProcessed.Contains(entity))
                {
                    continue;
                }

                IInspectionPlanEntity parentPart = lookupService.FindParentPart(entity, alreadyProcessed);
                if (parentPart != null)
                {
                    result.Add(parentPart);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns null as soon as the climb reaches a characteristic that was already visited,
        /// because that chain's part, if any, has been recorded by the earlier climb. Every
        /// characteristic passed and the final entity are marked as visited.
        /// </summary>
        private static IInspectionPlanEntity FindParentPart(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity, HashSet<IInspectionPlanEntity> alreadyProcessed)
        {
            IInspectionPlanEntity result = entity;
            while (result != null && result.Type == InspectionPlanEntity.Characteristic)
            {
                if (alreadyProcessed.Contains(result))
                {
                    return null;
                }

                alreadyProcessed.Add(result);
                result = (result as InspectionPlanModelItem)?.Parent ?? lookupService.GetEntity(result.Path.ParentPath);
            }

            alreadyProcessed.Add(result);
            return result;
        }

        /// <summary>
        /// A null or root path comes back unchanged. Otherwise the path is rebuilt one element at a
        /// time. When a prefix is not found, its last element is retried with its type swapped: a
        /// Part becomes a Characteristic and any other type becomes a Part. If that also fails, the
        /// original path is returned. Example: A(part)/B(part), where B is really a characteristic,
        /// becomes A(part)/B(characteristic).
        /// </summary>
        public static PathInformation CorrectPath(this IInspectionPlanLookupService lookupService, PathInformation path)
        {
            if (path == null || path.IsRoot)
            {
                return path;
            }

            var pathElements = new List<PathElement>();
            foreach (var element in path)
            {
                pathElements.Add(element);
                var pulledPath = new PathInformation(pathElements);
                if (lookupService.GetEntity(pulledPath) == null)
                {
                    pathElements.RemoveAt(pathElements.Count - 1);
                    pathElements.Add(new PathElement(element.Type == InspectionPlanEntity.Part ? InspectionPlanEntity.Characteristic : InspectionPlanEntity.Part, element.Value));
                    if (lookupService.GetEntity(new PathInformation(pathElements)) == null)
                    {
                        pathElements.Clear();
                        break;
                    }
                }
            }

            return pathElements.Count > 0 ? new PathInformation(pathElements) : path;
        }

        #region CreateMathInterpreter

        /// <summary>
        /// Creates the interpreter of the formulas of calculated characteristics. Attributes of characteristics are read
        /// through the lookup service unless the caller gives its own reader.
        /// </summary>
        public static PiWeb.Api.DataService.Calculation.MathInterpreter CreateMathInterpreter(this IInspectionPlanLookupService lookupService, Func<PathInformation, ushort, DateTime?, object> getCharacteristicAttribute = null)
        {
            return new PiWeb.Api.DataService.Calculation.MathInterpreter(getCharacteristicAttribute ?? ((path, key, time) => lookupService.GetCharacteristicAttribute(path, key, time)));
        }

        #endregion

        #region GetCharacteristicAttribute

        /// <summary>
        /// Returns null when the path resolves to no entity. With no time it reads the current
        /// attribute value, otherwise the value at that time.
        /// </summary>
        private static object GetCharacteristicAttribute(this IInspectionPlanLookupService lookupService, PathInformation path, ushort key, DateTime? time)
        {
            object result = null;
            var entity = lookupService.GetEntity(path);
            if (entity != null)
            {
                result = time == null
                    ? entity[key]
                    : entity[key, time.Value];
            }
            return result;
        }

        #endregion

        #region GetChildPaths

        /// <summary>
        /// Asks for unsorted children. A null array gives an empty sequence instead of an
        /// exception.
        /// </summary>
        private static IEnumerable<PathInformation> GetChildPaths(this IInspectionPlanLookupService lookupService, PathInformation parent)
        {
            var children = lookupService.GetChildren(parent, false);
            if (children == null)
            {
                return new PathInformation[0];
            }

            return children.Select(ch => ch.Path);
        }

        #endregion

        /// <summary>
        /// Only calculated characteristics have dependents. The result is every characteristic
        /// reached through formula references, directly or indirectly. Example: X = Y + Z and Y = W
        /// gives Y, Z and W in no set order. Any exception during parsing or lookup discards the
        /// whole result and gives an empty array.
        /// </summary>
        public static IInspectionPlanEntity[] GetDependentCharacteristics(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity)
        {
            if (!entity.IsCalculatedCharacteristic())
            {
                return new IInspectionPlanEntity[0];
            }

            try
            {
                // Reference equality means two different instances of the same entity would both
                // be kept. The Distinct calls of the callers then use default equality.
                var result = new HashSet<IInspectionPlanEntity>(default(ReferenceEqualityComparer<IInspectionPlanEntity>));
                lookupService.GetDependentCharacteristics(entity, result);
                return result.ToArray();
            }
            catch
            {
            }

            return new IInspectionPlanEntity[0];
        }

        /// <summary>
        /// Parses the formula with the entity's path as context. Because Contains is checked before
        /// recursing, a cycle between formulas ends instead of recursing forever. The start entity
        /// appears only if some formula refers back to it. An empty formula ends the branch.
        /// </summary>
        private static void GetDependentCharacteristics(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity, ISet<IInspectionPlanEntity> result)
        {
            string formula = entity.GetFormula();
            if (string.IsNullOrEmpty(formula))
            {
                return;
            }

            // A fresh interpreter is built on each level so that the parse state of one formula is
            // not mixed with another's.
            var mathInterpreter = CreateMathInterpreter(lookupService, null);
            mathInterpreter.Parse(formula, entity.Path);
            foreach (PathInformation dependentPath in mathInterpreter.GetDependentCharacteristics())
            {
                IInspectionPlanEntity dependentEntity = lookupService.GetEntity(dependentPath);
                if (dependentEntity != null && !result.Contains(dependentEntity))
                {
                    result.Add(dependentEntity);
                    lookupService.GetDependentCharacteristics(dependentEntity, result);
                }
            }
        }

        /// <summary>
        /// An entity with its own CAD location stands for itself alone. Otherwise its dependent
        /// characteristics that have one are used, and non-calculated entities without a location
        /// give an empty array.
        /// </summary>
        public static IInspectionPlanEntity[] GetDependentCadLocationEntities(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity)
        {
            if (entity == null)
            {
                return InspectionPlanServiceExtensions.EmptyEntityList;
            }

            if (entity.GetCadLocation().HasValue)
            {
                return new[] { entity };
            }

            return lookupService.GetDependentCharacteristics(entity)
                    .Where(e => e.GetCadLocation().HasValue).Distinct().ToArray();
        }

        /// <summary>
        /// Follows the same rule as GetDependentCadLocationEntities, but tests for a drawing target
        /// instead of a CAD location.
        /// </summary>
        public static IInspectionPlanEntity[] GetDependentDrawingTargetEntities(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity)
        {
            if (entity == null)
            {
                return InspectionPlanServiceExtensions.EmptyEntityList;
            }

            if (entity.GetDrawingTarget().HasValue)
            {
                return new[] { entity };
            }

            return lookupService.GetDependentCharacteristics(entity)
                    .Where(e => e.GetDrawingTarget().HasValue).Distinct().ToArray();
        }

        /// <summary>
        /// The try only wraps the loop, so an exception keeps the points already added and returns
        /// them. Duplicate points are merged by CadPoint's own equality. A null entity gives an
        /// empty array.
        /// </summary>
        public static PiWeb.UI.Controls.CadPoint[] ToCadPoint(this IInspectionPlanLookupService lookupService, IInspectionPlanEntity entity)
        {
            var result = new HashSet<PiWeb.UI.Controls.CadPoint>();
            try
            {
                var entityCadPosition = lookupService.GetDependentCadLocationEntities(entity);

                foreach (var cadPosition in entityCadPosition)
                {
                    var position = cadPosition.GetCadLocation();
                    if (position.HasValue)
                    {
                        string cadCategory = cadPosition.GetCategory();
                        // The colour comes from the entity's category, so all points of one
                        // category are drawn in the same colour.
                        System.Windows.Media.Color categoryColor = PiWeb.InspectionPlan.UI.DataTreeNode.GetCategoryColorWpf(cadCategory);

                        result.Add(new PiWeb.UI.Controls.CadPoint(categoryColor, position.Value, cadPosition.GetCadDirection(), cadCategory, cadPosition));
                    }
                }
            }
            catch
            {
            }
            return result.ToArray();
        }
    }
}
