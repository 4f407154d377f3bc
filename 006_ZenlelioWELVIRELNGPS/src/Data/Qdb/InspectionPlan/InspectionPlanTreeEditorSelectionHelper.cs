using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{
#nullable disable
    /// <summary>
    /// Each overload pair does the same work: one reads from the tree view, the other from a plain
    /// selection list with a model.
    /// </summary>
    public static class InspectionPlanTreeEditorSelectionHelper
    {
        /// <summary>
        /// Returns a list of part pathes of all selected parts in the selected order.
        /// </summary>
        /// <param name="tree">OBJECT SELECT, Inspection Plan Tree</param>
        public static PathInformation[] GetSelectedParts(InspectionPlanTreeView tree)
        {
            // Keeps selection order and discards non-part paths.
            return tree.SelectedPaths.Where(p => p.Type == InspectionPlanEntity.Part).ToArray();
        }

        /// <summary>
        /// Returns a list of characteristic pathes of all selected characteristics in the selected order.
        /// </summary>
        /// <param name="tree">OBJECT SELECT, Inspection Plan Tree</param>
        public static PathInformation[] GetSelectedCharacteristics(InspectionPlanTreeView tree)
        {
            return tree.SelectedPaths.Where(p => p.Type == InspectionPlanEntity.Characteristic).ToArray();
        }

        /// <summary>
        /// Returns a list of characteristic pathes of all selected characteristics and their sub-characteristics in the selected order.
        /// This list contains no double entries.
        /// </summary>
        /// <param name="tree">OBJECT SELECT, Inspection Plan Tree</param>
        public static PathInformation[] GetSelectedCharacteristicsWithChildren(InspectionPlanTreeView tree)
        {
            // The HashSet drops characteristics reached both through selection and as descendants.
            // Its output order is not the selection order.
            var characteristics = new HashSet<IInspectionPlanEntity>();
            var paths = tree.SelectedPaths.Where(p => p.Type == InspectionPlanEntity.Characteristic).ToList();

            if (paths.Count > 0)
            {
                // Each selected characteristic adds all of its descendant characteristics
                // depth-first.
                foreach (var path in paths.ToArray())
                {
                    AddChildren(tree, characteristics, path);
                }
            }

            // The selected characteristics themselves are added last. Paths missing from the model
            // are dropped, and so are entities that are not characteristics.
            characteristics.UnionWith(paths
                .Select(p => tree.Model[p])
                .FilterNull()
                .Where(p => p.IsCharacteristic()));

            return characteristics.Select(p => p.Path).ToArray();

            // Recursion stops at non-characteristic children, so characteristics below a
            // non-characteristic node are not collected.
            static void AddChildren(InspectionPlanTreeView tree, HashSet<IInspectionPlanEntity> characteristics, PathInformation path)
            {
                foreach (var entity in tree.Model.GetChildren(path, false).Where(p => p.IsCharacteristic()))
                {
                    characteristics.Add(entity);
                    AddChildren(tree, characteristics, entity.Path);
                }
            }
        }

        /// <summary>
        /// Returns a list of part pathes of all selected parts in the selected order.
        /// </summary>
        /// <param name="selection">Selection list.</param>
        public static PathInformation[] GetSelectedParts(ICollection<PathInformation> selection)
        {
            // A null selection yields an empty array.
            return (selection ?? Enumerable.Empty<PathInformation>()).Where(p => p.Type == InspectionPlanEntity.Part).ToArray();
        }

        /// <summary>
        /// Returns a list of characteristic pathes of all selected characteristics in the selected order.
        /// </summary>
        /// <param name="selection">Selection list.</param>
        public static PathInformation[] GetSelectedCharacteristics(ICollection<PathInformation> selection)
        {
            return (selection ?? Enumerable.Empty<PathInformation>()).Where(p => p.Type == InspectionPlanEntity.Characteristic).ToArray();
        }

        /// <summary>
        /// Returns a list of characteristic pathes of all selected characteristics and their sub-characteristics in the selected order.
        /// This list contains no double entries.
        /// </summary>
        /// <param name="selection">Selection list.</param>
        /// <param name="model">Inspection plan model.</param>
        public static PathInformation[] GetSelectedCharacteristicsWithChildren(ICollection<PathInformation> selection, AbstractInspectionPlanModel model)
        {
            var characteristics = new HashSet<IInspectionPlanEntity>();
            // A null selection yields an empty result instead of throwing.
            var paths = (selection ?? Enumerable.Empty<PathInformation>()).Where(p => p.Type == InspectionPlanEntity.Characteristic).ToList();

            if (paths.Count > 0)
            {
                foreach (var path in paths.ToArray())
                {
                    AddChildren(model, characteristics, path);
                }
            }

            // Paths the model cannot resolve are skipped by FilterNull.
            characteristics.UnionWith(paths
                                      .Select(p => model[p])
                                      .FilterNull()
                                      .Where(p => p.IsCharacteristic()));

            return characteristics.Select(p => p.Path).ToArray();

            // Descends only through characteristic children, the same as the tree-based overload.
            static void AddChildren(AbstractInspectionPlanModel model, HashSet<IInspectionPlanEntity> characteristics, PathInformation path)
            {
                foreach (var entity in model.GetChildren(path, false).Where(p => p.IsCharacteristic()))
                {
                    characteristics.Add(entity);
                    AddChildren(model, characteristics, entity.Path);
                }
            }
        }
    }
}
