/*
 * Holds the inspection plan entities bound to a page. From them it derives, lazily, the
 * characteristics, the characteristics their formulas depend on, and the parent parts of both
 * through the lookup service. Each derived array is cached in a field on first access and not
 * recomputed, so later answers from the service are not seen. Instances are combined by uniting
 * their entities, and equality compares entity sets, so two instances with the same entities in
 * any order are equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    public class PageDataBindingInformation
    {
        readonly IInspectionPlanLookupService _LookupService;
        PathInformation _CommonParentPart;
        IInspectionPlanEntity[] _CharacteristicsFromDataBinding;
        IInspectionPlanEntity[] _CalculatedCharacteristics;
        IInspectionPlanEntity[] _CharacteristicsFromFormulas;
        IInspectionPlanEntity[] _ParentPartsFromDataBinding;
        IInspectionPlanEntity[] _AllParentParts;
        IInspectionPlanEntity[] _AllCharacteristics;
        HashSet<Guid> _CharacteristicsFromDataBindingHashSet;
        HashSet<Guid> _AllCharacteristicHashSet;

        /// <summary>
        /// A null entity array becomes an empty one, so Count and every lazy property work on an
        /// array.
        /// </summary>
        PageDataBindingInformation(IInspectionPlanLookupService lookupService, params IInspectionPlanEntity[] entities)
        {
            _LookupService = lookupService ?? throw new ArgumentNullException(nameof(lookupService));
            Entities = entities ?? new IInspectionPlanEntity[] { };
        }

        public int Count => Entities.Length;

        public IInspectionPlanEntity[] Entities { get; }

        public IInspectionPlanEntity[] CharacteristicsFromDataBinding
        {
            get
            {
                // FilterCharacteristics fills this array and the calculated one in a single pass,
                // so reading either property also fills the other.
                FilterCharacteristics();
                return _CharacteristicsFromDataBinding;
            }
        }

        public HashSet<Guid> CharacteristicUuidsFromDataBinding
        {
            get
            {
                if (_CharacteristicsFromDataBindingHashSet == null)
                {
                    _CharacteristicsFromDataBindingHashSet = new HashSet<Guid>(CharacteristicsFromDataBinding.Select(c => c.Uuid));
                }

                return _CharacteristicsFromDataBindingHashSet;
            }
        }

        public HashSet<Guid> AllCharacteristicUuids
        {
            get
            {
                if (_AllCharacteristicHashSet == null)
                {
                    // Reading AllCharacteristics runs the whole chain: filtering, then a
                    // dependency lookup for every calculated characteristic.
                    _AllCharacteristicHashSet = new HashSet<Guid>(AllCharacteristics.Select(c => c.Uuid));
                }

                return _AllCharacteristicHashSet;
            }
        }

        public IInspectionPlanEntity[] CalculatedCharacteristics
        {
            get
            {
                FilterCharacteristics();
                return _CalculatedCharacteristics;
            }

        }

        public IInspectionPlanEntity[] CharacteristicsFromFormulas
        {
            get
            {
                EvaluateCalculatedCharacteristics();
                return _CharacteristicsFromFormulas;
            }
        }

        public IInspectionPlanEntity[] AllCharacteristics
        {
            get
            {
                if (_AllCharacteristics == null)
                {
                    // Union drops duplicates by the entity comparer, so a characteristic that is
                    // bound directly and also referenced by a formula appears once, in its data
                    // binding position.
                    _AllCharacteristics = CharacteristicsFromDataBinding.Union(CharacteristicsFromFormulas, InspectionPlanEntityEqualityComparer.Default).ToArray();
                }

                return _AllCharacteristics;
            }
        }

        public IInspectionPlanEntity[] ParentPartsFromDataBinding
        {
            // Looked up for all entities, not only for characteristics.
            get { return _ParentPartsFromDataBinding ?? (_ParentPartsFromDataBinding = _LookupService.GetParentParts(Entities)); }
        }

        public IInspectionPlanEntity[] AllParentParts
        {
            get
            {
                if (_AllParentParts == null)
                {
                    // Adds the parent parts of characteristics that are reached only through
                    // formulas.
                    var parentPartsFromFormulas = _LookupService.GetParentParts(CharacteristicsFromFormulas);

                    _AllParentParts = ParentPartsFromDataBinding.Union(parentPartsFromFormulas, InspectionPlanEntityEqualityComparer.Default).Distinct(InspectionPlanEntityEqualityComparer.Default).ToArray();
                }

                return _AllParentParts;
            }
        }

        /// <summary>
        /// Cached after the first call; it uses only the parent parts from the data binding, not
        /// those from formulas.
        /// </summary>
        public PathInformation CommonParentPart => _CommonParentPart == null ? (_CommonParentPart = QdbDataProviderHelper.FindCommonParent(ParentPartsFromDataBinding)) : _CommonParentPart;

        void FilterCharacteristics()
        {
            if (_CharacteristicsFromDataBinding == null)
            {
                var filtered = new List<IInspectionPlanEntity>(Entities.Length);
                var calculatedCharacteristics = new List<IInspectionPlanEntity>(Entities.Length);
                // Each calculated characteristic goes into both lists, so the calculated array is
                // a subset of the characteristics array.
                foreach (var entity in Entities.Where(g => g.IsCharacteristic()))
                {
                    filtered.Add(entity);

                    if (entity.IsCalculatedCharacteristic())
                    {
                        calculatedCharacteristics.Add(entity);
                    }
                }

                _CharacteristicsFromDataBinding = filtered.ToArray();
                _CalculatedCharacteristics = calculatedCharacteristics.ToArray();
            }
        }

        void EvaluateCalculatedCharacteristics()
        {
            if (_CharacteristicsFromFormulas == null)
            {
                // The set uses the entity comparer, so a characteristic that several formulas
                // depend on is kept once.
                var result = new HashSet<IInspectionPlanEntity>(InspectionPlanEntityEqualityComparer.Default);
                foreach (var calculatedCharacteristic in CalculatedCharacteristics)
                {
                    // If the lookup for one characteristic throws, the exception is swallowed:
                    // that characteristic adds nothing and the others still contribute.
                    try
                    {
                        result.UnionWith(_LookupService.GetDependentCharacteristics(calculatedCharacteristic));
                    }
                    catch (Exception)
                    {
                    }
                }

                _CharacteristicsFromFormulas = result.ToArray();
            }
        }

        public PageDataBindingInformation CalculateGlobalParentParts(Report report, MeasurementSearchCriteria.SearchCriteriaMode searchCriteriaMode, MeasurementSearchCriteria.AmsID layer)
        {
            // Per-page criteria return this instance unchanged; otherwise the parent parts of
            // every page in the report are gathered for the given layer.
            if (searchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UsePerPageSearchCriteria)
            {
                return this;
            }

            var allPageDataBindingInformationsOfReport = new HashSet<PageDataBindingInformation>();
            foreach (var page in report.Pages)
            {
                var bindingInformation = page.GetPageDataBindingInformationForSpecificLayer(RequestDataMode.Update, layer, false);
                allPageDataBindingInformationsOfReport.Add(bindingInformation);
            }

            // This instance is added too; the set relies on the Equals and GetHashCode overrides,
            // so a page binding equal to this one counts once.
            allPageDataBindingInformationsOfReport.UnionWith(new[] { this });

            var allParentParts = allPageDataBindingInformationsOfReport.SelectMany(b => b.AllParentParts).Distinct(InspectionPlanEntityEqualityComparer.Default).ToArray();
            // The result keeps this page's entities but carries the parent parts of the whole
            // report.
            return CreateWithExplicitParentPartList(_LookupService, Entities, allParentParts);
        }

        public PageDataBindingInformation UnionWith(params PageDataBindingInformation[] otherBindings)
        {
            // If the other bindings hold no entities at all, including when none are passed, this
            // instance is returned as it is.
            if (otherBindings.Sum(b => b.Count) == 0)
            {
                return this;
            }

            // Prepend puts this instance first, so its entities enter the union before those of
            // the others.
            return CreateByUnion(_LookupService, otherBindings.Prepend(this));
        }

        public static PageDataBindingInformation CreateByUnion(IInspectionPlanLookupService lookupService, IEnumerable<PageDataBindingInformation> bindings)
        {
            // Entities that are equal under the entity comparer are kept once; the array order
            // follows HashSet enumeration, which is not guaranteed.
            var entities = new HashSet<IInspectionPlanEntity>(InspectionPlanEntityEqualityComparer.Default);
            foreach (var informations in bindings)
            {
                entities.UnionWith(informations.Entities);
            }

            return new PageDataBindingInformation(lookupService, entities.ToArray());
        }

        public static PageDataBindingInformation Create(IInspectionPlanLookupService lookupService, params IInspectionPlanEntity[] entities)
        {
            return new PageDataBindingInformation(lookupService, entities);
        }

        public static PageDataBindingInformation CreateWithExplicitParentPartList(IInspectionPlanLookupService lookupService, IInspectionPlanEntity[] entities, IInspectionPlanEntity[] explicitParentParts)
        {
            // The parent parts are merged into the entity list and preset in both parent-part
            // caches, so the lookup service is not asked for them. For example, entities {A, B}
            // with parts {P} give Entities {A, B, P} and AllParentParts {P}, without any formula
            // parent parts.
            return new PageDataBindingInformation(lookupService, entities.Union(explicitParentParts, InspectionPlanEntityEqualityComparer.Default).ToArray())
            {
                _ParentPartsFromDataBinding = explicitParentParts,
                _AllParentParts = explicitParentParts
            };
        }

        public override string ToString()
        {
            return $"{CommonParentPart}, {Count} items";
        }

        public override int GetHashCode()
        {
            // Only Count feeds the hash, so equal entity sets always hash alike, and every
            // instance with the same count lands in the same bucket.
            return Count.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var dataBindingInfo = obj as PageDataBindingInformation;
            if (dataBindingInfo != null && Count == dataBindingInfo.Count)
            {
                // Counts are compared first; SetEquals then ignores order and uses the entity
                // comparer for this side's set.
                var entitiyHashSet = new HashSet<IInspectionPlanEntity>(Entities, InspectionPlanEntityEqualityComparer.Default);
                return entitiyHashSet.SetEquals(dataBindingInfo.Entities);
            }

            return false;
        }
    }
}
