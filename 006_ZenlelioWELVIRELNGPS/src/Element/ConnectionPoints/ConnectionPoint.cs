using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints
{
    /// <summary>
    /// A point on an element that connecting elements can snap to.
    /// </summary>
    public abstract class ConnectionPoint
    {
        /// <summary>
        /// The unique id within a parent element
        /// </summary>
        public abstract int Id { get; }

        /// <summary>
        /// Gets the exact location for the connection point. THE REASON THIS METHOD DOES NOT RETURN A STRING IS, THAT THIS WAY
        /// WE HAVE BETTER STRUCTURE IN CODE; this should not be converted to a string for a simple list generation, use the
        /// DataTreeNode.Element instead, which holds this ConnectionPoint, too!!!
        /// 
        /// The location is in *element-coordinates*, meaning it includes potential rotation of the parent-element!
        /// </summary>
        public abstract UnitPoint GetLocation(Element parent);

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConnectionPoint"/> has to be serialized.
        /// </summary>
        public virtual bool NeedsSerialization => true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConnectionPoint"/> is enabled to optimize this <see cref="ConnectionPoint"/>.
        /// </summary>
        public virtual bool OptimizeConnectionPointEnabled { get; set; }

        public UnitPoint GetGlobalLocation(Element parent)
        {
            return parent.Element2Global(GetLocation(parent));
        }

        /// <summary>
        /// By default the preview location ignores the pending modification and equals the current
        /// global location.
        /// </summary>
        public virtual UnitPoint GetGlobalPreviewLocation(Element parent, Modification modification)
        {
            return GetGlobalLocation(parent);
        }

        /// <summary>
        /// Finds the nearest <see cref="ConnectionPoint"/> to a given <paramref name="hitpoint"/>.
        /// </summary>
        public static ModificationHelper.ConnectionPointInfo FindNearestConnectionPoint(IEnumerable<Element> elements, UnitPoint hitpoint, double snapRange, bool recursive = false)
        {
            ModificationHelper.ConnectionPointInfo result = null;
            // Starts at the largest double so the first point inside snap range is always taken.
            double distance = double.MaxValue;

            foreach (Element element in elements)
            {

                // Groups are searched only when recursive is set; otherwise their points are
                // skipped.
                if (element is Group group)
                {
                    if (recursive)
                    {
                        // Only children with group connection points are searched, and deeper
                        // groups recursively as well.
                        var groupChildResult = FindNearestConnectionPoint(group.Children.Where(el => el.HasGroupConnectionPoints),
                            hitpoint, snapRange, true);
                        if (groupChildResult != null)
                        {
                            var guid = groupChildResult.ConnectionPoint.GetGlobalLocation(groupChildResult.TargetElement);
                            double d = hitpoint.DistanceTo(guid).AsMm;

                            // Distance is in mm, and a point must be strictly closer than
                            // snapRange; on equal distance the first one found wins.
                            if (d < distance && d < snapRange)
                            {
                                distance = d;
                                result = groupChildResult;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ConnectionPoint connectionPoint in element.ConnectionPoints)
                    {
                        double d = hitpoint.DistanceTo(connectionPoint.GetGlobalLocation(element)).AsMm;

                        if (d < distance && d < snapRange)
                        {
                            distance = d;
                            result = new ModificationHelper.ConnectionPointInfo(connectionPoint, element);
                        }
                    }
                }
            }

            // Null when no point lies within snap range or the element list is empty.
            return result;
        }

        public virtual void Serialize(IWritableNode node)
        {
            // Nothing to do here
        }

        public virtual void Deserialize(IReadableNode node)
        {
            // Nothing to do here
        }
    }
}
