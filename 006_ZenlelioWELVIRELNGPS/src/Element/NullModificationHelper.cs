/*
 * Acts as a modification helper that offers nothing to edit: it exposes no grips and hides the
 * bounding rectangle. CreateModification returns null, so callers must handle a null modification.
 * Preview and perform do nothing. PagePart uses it, which turns off interactive modification for
 * page parts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class NullModificationHelper : ModificationHelper
    {
        public NullModificationHelper(Element element)
            : base(element)
        {
        }

        public override IEnumerable<ModificationPoint> ModificationPoints => Enumerable.Empty<ModificationPoint>();

        public override bool BoundingRectVisible => false;

        public override Modification CreateModification(ModificationPoint point, Element[] context, Vector locationDelta, double zoom)
        {
            return null;
        }

        public override void PreviewModification(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
        {
        }

        public override void PerformModification(Modification modification, bool snapToGrid)
        {
        }
    }
}
