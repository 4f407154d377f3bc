/*
 * Extension methods that work out an element's effective data binding by walking up its Parent
 * chain. Filters are gathered across several levels, each comparer comes from the nearest level
 * that defines one, and data names come from the first level that settles them. The
 * ChangeDataBinding overloads replace or edit an element's DataBinding and then refresh its entity
 * attributes through SetAttributesFor, ordered with the inspection plan service's comparer.
 * GetParentPartUuid combines the bound part paths, page-level binding information and loaded
 * measurements to find a single part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding;

public static class DataBindingExtensions
{
    /// <summary>
    /// Tells whether a source must evaluate its binding for a request mode. A null source gives
    /// false, as does any mode other than None, Prepare or Update.
    /// </summary>
    public static bool IsDataBindingEvaluationRequiredFor(this IDataBindingSource elem, RequestDataMode requestDataMode)
    {
        if (elem == null)
            return false;

        switch (requestDataMode)
        {
            // synchronous fallback to measurement data must be possible when providing a specific layer
            case RequestDataMode.None:
                // None always needs evaluation, even when no measurement data is requested for
                // either phase.
                return true;

            case RequestDataMode.Prepare:
                return elem.RequestedMeasurementDataOnPrepare != MeasurementDataType.None;

            case RequestDataMode.Update:
                return elem.RequestedMeasurementDataOnUpdate != MeasurementDataType.None;

            default:
                return false;
        }
    }

    /// <returns>
    /// An empty list if no filter is found.
    /// </returns>
    public static IList<Filter> GetInspectionPlanFilters(this IDataBindingSource elem)
    {
        // SlimList is filled by inserting at index 0, so the result runs from the root-most level
        // down to the element. For example, child filter A and parent filter B give [B, A].
        var result = new SlimList<Filter>();

        // The walk ends after the first level that has checked data names or whose multi type
        // wants no data name. That level's own filter is still included, because it is added
        // before the break test.
        while (elem != null)
        {
            // NOTE: Add all filters until the first element has a data binding which is not empty.
            var filter = elem.DataBinding.InspectionPlanFilter;
            if (filter != null)
                result.Insert(0, filter);

            var dataBinding = elem.DataBinding;
            if (dataBinding.CheckedDataNames.Any() || !dataBinding.MultiType.WantsDataName())
                break;

            elem = elem.Parent;
        }

        return result;
    }

    /// <returns>
    /// An empty list if no filter is found.
    /// </returns>
    public static IList<IPlotDataFilter> GetPlotDataFilters(this IDataBindingSource elem)
    {
        // Once set, this flag keeps characteristic-type filters from higher levels out of the
        // result. Other filter types are still collected all the way to the root.
        bool characterisitcFilterEncountered = false;
        var result = new List<IPlotDataFilter>();

        while (elem != null)
        {
            // NOTE: All filters until the first element has a data binding which is not empty are added. Additionally the first characteristic filter encountered is added, too.
            if (elem.DataBinding.PlotDataFilters.Length > 0)
            {
                foreach (var plotDataFilter in elem.DataBinding.PlotDataFilters)
                {
                    // Characteristic filters on the level that sets the flag are still taken,
                    // because the flag is only updated after this loop.
                    if (!characterisitcFilterEncountered || plotDataFilter.FilterType != PlotDataFilterType.Characteristic)
                        result.Add(plotDataFilter);
                }
            }

            if (elem.DataBinding.CheckedDataNames.Any() || !elem.DataBinding.MultiType.WantsDataName())
                characterisitcFilterEncountered = true;

            elem = elem.Parent;
        }

        // Filters were gathered child-first, so reversing puts ancestors first. Child [X] and
        // parent [Y] end as [Y, X]. Filters within one level also come out in reverse order.
        if (result.Count > 0)
            result.Reverse();

        return result;
    }

    /// <summary>
    /// Returns the nearest inspection plan comparer. A level that defines a characteristic comparer
    /// first stops the search with null, so a characteristic comparer nearer the element hides any
    /// inspection plan comparer above it. When one level defines both, this method returns its
    /// inspection plan comparer.
    /// </summary>
    public static InspectionPlanEntityComparer GetInspectionPlanComparer(this IDataBindingSource elem)
    {
        while (elem != null)
        {
            var result = elem.DataBinding.InspectionPlanComparer;
            if (result != null)
                return result;

            if (elem.DataBinding.CharacteristicComparer != null)
                return null;

            elem = elem.Parent;
        }

        return null;
    }

    /// <summary>
    /// Unlike the other two comparer lookups, nothing hides a measurement comparer: the first
    /// non-null one up to the root is returned.
    /// </summary>
    public static MeasurementComparer GetMeasurementComparer(this IDataBindingSource elem)
    {
        while (elem != null)
        {
            var result = elem.DataBinding.MeasurementComparer;
            if (result != null)
                return result;

            elem = elem.Parent;
        }

        return null;
    }

    /// <summary>
    /// Mirror of GetInspectionPlanComparer: an inspection plan comparer met first ends the search
    /// with null. When one level defines both, the characteristic comparer wins here.
    /// </summary>
    public static MultiCharacteristicComparer GetCharacteristicComparer(this IDataBindingSource elem)
    {
        while (elem != null)
        {
            var result = elem.DataBinding.CharacteristicComparer;
            if (result != null)
                return result;

            if (elem.DataBinding.InspectionPlanComparer != null)
                return null;

            elem = elem.Parent;
        }

        return null;
    }

    public static InheritedDataName GetResultingDataNames(this IDataBindingSource dataBindingSource)
    {
        IDataBindingSource dataNameSource = dataBindingSource.GetResultingDataNameSource();

        // A null source only arises when the element itself is null, since the root of any chain
        // is always returned as a source.
        if (dataNameSource == null)
        {
            // NOTE: No direct or indirect data binding was found -> neither data names nor a multi characteristic type are defined.
            return new InheritedDataName(MultiCharacteristicType.SelectedOnly, EmptyDataNames, null);
        }

        // A level that ignores its binding in design mode also ends the source search, so it is
        // turned into the empty result here instead of being read.
        if (dataNameSource.IgnoreDataBindingInDesignMode && dataNameSource.DesignMode)
            return new InheritedDataName(MultiCharacteristicType.SelectedOnly, EmptyDataNames, null);

        var multiCharacteristicType = dataNameSource.DataBinding.MultiType;
        // Distinct drops duplicate checked names, so the same name checked twice is reported once.
        var dataNames = dataNameSource.DataBinding.CheckedDataNames.Distinct().ToArray();
        var referencedPageId = dataNameSource.DataBinding.ReferencedPage;
        return new InheritedDataName(multiCharacteristicType, dataNames, referencedPageId);
    }

    public static IDataBindingSource GetResultingDataNameSource(this IDataBindingSource dataBindingSource)
    {
        for (IDataBindingSource currentDataBindingSource = dataBindingSource; currentDataBindingSource != null; currentDataBindingSource = currentDataBindingSource.Parent)
        {
            if (currentDataBindingSource.IgnoreDataBindingInDesignMode && currentDataBindingSource.DesignMode)
            {
                return currentDataBindingSource;
            }

            // Stops at the first level that has checked names, that is the root, or whose multi
            // type wants no data name. A chain with no names anywhere therefore resolves to the
            // root's binding.
            if (currentDataBindingSource.DataBinding.CheckedDataNames.Count > 0 || currentDataBindingSource.Parent == null || !currentDataBindingSource.DataBinding.MultiType.WantsDataName())
            {
                return currentDataBindingSource;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects, element first and root last, every level whose binding sets any comparer, an
    /// inspection plan filter or a non-empty plot filter list. Levels in between without these are
    /// skipped.
    /// </summary>
    public static IReadOnlyCollection<IDataBindingSource> GetAmbientDataNameSource(this IDataBindingSource dataBindingSource)
    {
        List<IDataBindingSource> result = new List<IDataBindingSource>();

        for (IDataBindingSource currentDataBindingSource = dataBindingSource; currentDataBindingSource != null; currentDataBindingSource = currentDataBindingSource.Parent)
        {
            if (IsAmbientDataNameSource(currentDataBindingSource.DataBinding))
            {
                result.Add(currentDataBindingSource);
            }
        }

        return result;
    }

    private static bool IsAmbientDataNameSource(DataBinding dataBinding)
    {
        return null != dataBinding.CharacteristicComparer
               || null != dataBinding.InspectionPlanComparer
               || null != dataBinding.MeasurementComparer
               || null != dataBinding.InspectionPlanFilter
               || (null != dataBinding.PlotDataFilters && dataBinding.PlotDataFilters.Length > 0);
    }

    public static DataName FirstDataName(this IDataBindingSource dataBindingSource)
    {
        // Yields the default DataName value when no names resolve.
        return dataBindingSource.GetResultingDataNames().DataNames.FirstOrDefault();
    }

    public static PathInformation DataBindingToPathInformation(this IDataBindingSource element)
    {
        IReadOnlyList<DataName> dataNames = element.GetResultingDataNames().DataNames;
        // Zero or several resolved names give null; only a single name maps to its path.
        if (dataNames.Count != 1)
            return null;

        return dataNames[0].Path;
    }

    public static MultiCharacteristicType GetDefaultMultiType(Type elementType)
    {
        // Element types without DataBindingConditionAttribute fall back to SelectedOnly here and
        // allow multi type changes in IsMultiTypeChangeAllowed.
        var attr = AttributeCache<DataBindingConditionAttribute>.Get(elementType);
        if (attr != null)
            return attr.DefaultMultiCharacteristicType;

        return MultiCharacteristicType.SelectedOnly;
    }

    public static bool IsMultiTypeChangeAllowed(Type elementType)
    {
        var attr = AttributeCache<DataBindingConditionAttribute>.Get(elementType);
        return attr == null || attr.AllowMultiTypeChange;
    }

    public static IList<PathInformation> GetPartPathsFromDataBinding(this IDataBindingSource elem)
    {
        var dataBinding = elem.GetResultingDataNames();
        // Multi types that want no data name yield no part paths at all.
        if (!dataBinding.MultiType.WantsDataName())
            return new PathInformation[0];

        var parentParts = new HashSet<PathInformation>();
        // Names without a path are skipped. Parts bound directly and the parent parts of bound
        // characteristics are merged in the set, so a part reached both ways appears once.
        parentParts.UnionWith(dataBinding.DataNames.Select(d => d.Path).FilterNull().Where(p => p.Type == InspectionPlanEntity.Part));
        parentParts.UnionWith(dataBinding.DataNames.Select(d => d.Path).FilterNull().Where(path => path.Type == InspectionPlanEntity.Characteristic).FindParentParts());

        return parentParts.ToArray();
    }

    public static void RemoveDataBinding(this Element.Element elem)
    {
        // Both the binding and the entity attributes derived from it are cleared together.
        elem.DataBinding = null;
        elem.SetAttributesFor<IEnumerable<IInspectionPlanEntity>>(null);
    }

    public static void ChangeDataBinding(this Element.Element elem, IInspectionPlanService inspectionPlanService, IInstanceResolver instanceResolver, IDataTag[] nodes)
    {
        if (nodes == null)
            return;

        if (elem?.Page == null)
            return;

        // Edits go to a clone, and the element's binding object is only swapped at the end. So the
        // object held before the call is never changed.
        DataBinding overrideDataBinding = InMemorySnapshot.Clone(elem.DataBinding, instanceResolver);

        if (nodes.Length == 1)
        {
            // With one node, the tag's runtime type picks which part of the binding is replaced,
            // and everything else is kept from the clone. A DataBinding tag contributes only its
            // checked names, multi type and generic flag.
            if (nodes[0].Tag is DataBinding newDataBinding)
            {
                overrideDataBinding.SetCheckedDataNames(newDataBinding.CheckedDataNames);
                overrideDataBinding.MultiType = newDataBinding.MultiType;
                overrideDataBinding.IsGeneric = newDataBinding.IsGeneric;
            }
            else if (nodes[0].Tag is Filter filter)
            {
                overrideDataBinding.InspectionPlanFilter = InMemorySnapshot.Clone(filter, instanceResolver);
            }
            else if (nodes[0].Tag is IPlotDataFilter[] plotDataFilters)
            {
                overrideDataBinding.PlotDataFilters = plotDataFilters.ToArray();
            }
            else if (nodes[0].Tag is InspectionPlanEntityComparer comparer)
            {
                overrideDataBinding.InspectionPlanComparer = comparer;
            }
            else if (nodes[0].Tag is Tuple<MultiCharacteristicComparer, MeasurementComparer> multi)
            {
                // Only the comparers present in the tuple overwrite; a null item leaves the
                // existing comparer in place.
                if (multi.Item1 != null)
                    overrideDataBinding.CharacteristicComparer = multi.Item1;
                if (multi.Item2 != null)
                    overrideDataBinding.MeasurementComparer = multi.Item2;
            }
            else
            {
                // Any other tag is treated as a data node. Names that convert to empty are
                // dropped.
                overrideDataBinding.SetCheckedDataNames(nodes.Select(n => n.ToDataName()).Where(dn => !dn.IsEmpty).ToList());
            }
        }
        else
        {
            // An empty nodes array reaches this branch and clears the checked names.
            overrideDataBinding.SetCheckedDataNames(nodes.Select(n => n.ToDataName()).Where(dn => !dn.IsEmpty).ToList());
        }

        elem.DataBinding = overrideDataBinding;


        // update plot element
        if (inspectionPlanService != null)
        {
            if (nodes.Length == 1)
            {
                // selected a new plot element
                if (nodes[0].Tag is DataBinding binding)
                {
                    IEnumerable<IInspectionPlanEntity> entities = binding.CheckedDataNames
                        .Select(d => inspectionPlanService.GetEntity(d.Path))
                        .FilterNull()
                        .Select(k => k)
                        .AsEnumerable()
                        .OrderBy(k => k, inspectionPlanService.Comparer);

                    elem.SetAttributesFor(entities);
                    return;
                }
            }

            // Runs only when every node tag is an entity; a single node of another kind leaves the
            // attributes untouched. All returns true for an empty array, so no nodes sets an empty
            // attribute set.
            if (nodes.All(n => n.Tag is IInspectionPlanEntity))
            {
                IEnumerable<IInspectionPlanEntity> entities = nodes
                    .Select(node => node.Tag as IInspectionPlanEntity)
                    .FilterNull()
                    .Select(k => k)
                    .AsEnumerable()
                    .OrderBy(k => k, inspectionPlanService.Comparer);

                elem.SetAttributesFor(entities);
            }
        }
    }

    public static void ChangeDataBinding(this Element.Element elem, PathInformation path)
    {
        if (elem?.Page == null)
            return;


        // This overload edits the existing binding in place instead of cloning it, so other
        // holders of that binding object see the change. A null path clears the checked names.
        if (path == null)
            elem.DataBinding.SetCheckedDataNames(null);
        else
            elem.DataBinding.SetCheckedDataNames(new[] { path.ToDataName(elem.InspectionPlanService) });

        if (elem.InspectionPlanService != null)
            elem.SetAttributesFor(new[] { elem.InspectionPlanService.GetEntity(path) });
    }

    public static void ChangeDataBinding(this Element.Element elem, DataBinding dataBinding)
    {
        if (elem?.Page == null)
            return;

        // The given binding is stored as is. It must not be null when the element has an
        // inspection plan service, because its names are read right after.
        elem.DataBinding = dataBinding;
        if (elem.InspectionPlanService != null)
        {
            IEnumerable<IInspectionPlanEntity> entities = dataBinding.CheckedDataNames
                .Select(d => elem.InspectionPlanService.GetEntity(d.Path))
                .FilterNull()
                .Select(k => k)
                .AsEnumerable()
                .OrderBy(k => k, elem.InspectionPlanService.Comparer);
            elem.SetAttributesFor(entities);
        }
    }

    /// <summary>
    /// Branches on how many part paths the binding resolves to and returns a uuid only when one
    /// part can be singled out. Otherwise it returns null.
    /// </summary>
    public static Guid? GetParentPartUuid(this Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, IMeasurementService measurementService)
    {
        Page elementPage = element.Page;
        if (elementPage == null)
        {
            return null;
        }

        IList<PathInformation> paths = element.GetPartPathsFromDataBinding();
        if (paths.Count == 0)
        {
            // With no part paths, it falls back to the page's binding information in Update mode
            // for this element's layer. This only counts when it names exactly one parent part.
            PageDataBindingInformation pageDataBindingInformation = elementPage.GetPageDataBindingInformationForSpecificLayer(
                RequestDataMode.Update,
                SearchCriteriaSelector.Create(elementPage, element).AmsID);

            if (pageDataBindingInformation.ParentPartsFromDataBinding.Length == 1)
            {
                return pageDataBindingInformation.ParentPartsFromDataBinding[0].Uuid;
            }
        }
        else if (paths.Count == 1)
        {
            IInspectionPlanEntity part = inspectionPlanLookupService.GetEntity(paths[0]);
            return part?.Uuid;
        }
        else
        {
            // Several part paths: measurements are loaded with index -1, and a result only comes
            // from exactly one measurement view.
            IMeasurementViewCollection measurementViewCollection = measurementService.GetMeasurementsByIndex(element,-1);
            if (measurementViewCollection != null && measurementViewCollection.Count == 1)
            {
                IMeasurementView measurementView = measurementViewCollection.Single();
                // If all measurements in the view share one part uuid, that part is used.
                if (measurementView.Select(m => m.PartUUID).Distinct().Count() == 1)
                {
                    IInspectionPlanEntity part = inspectionPlanLookupService.GetEntity(measurementView.Measurements.First().PartUUID);
                    if (part != null)
                    {
                        return part.Uuid;
                    }
                }
                else if (measurementViewCollection.GroupingType == GroupingType.PrimaryMeasurementKey)
                {
                    IInspectionPlanEntity part = inspectionPlanLookupService.GetEntity(measurementView.Measurements.Last().PartUUID);
                    if (part != null)
                    {
                        return part.Uuid;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Shared empty array used in the unbound results of GetResultingDataNames.
    /// </summary>
    private static readonly DataName[] EmptyDataNames = new DataName[0];
}
