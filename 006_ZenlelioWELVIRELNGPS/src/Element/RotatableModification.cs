/*
 * Records a rotation drag: the point and context elements passed to the base modification, plus
 * the rotation delta for them.
 */
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class RotatableModification : Modification
    {
        public RotatableModification(
            RotatableModificationPoint pt,
            Element[] context,
            double rotationDelta)
            : base(pt, context)
        {
            RotationDelta = rotationDelta;
        }

        public double RotationDelta { get; }
    }
}
