/*
 * Holds the outcome of a snap: optional X and Y offsets and the lines that produced them. HasValue
 * is true when either axis snapped, and SnapLines is never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class SnappingResult
    {
        public SnappingResult()
            :this(null, null, null)
        {
            SnapLines = Enumerable.Empty<SnapLine>();
        }

        public SnappingResult(double? x, double? y, SnapLine[] snapLines)
        {
            X = x;
            Y = y;

            SnapLines = snapLines ?? Enumerable.Empty<SnapLine>();
        }

        public double? X { get; }

        public double? Y { get; }

        public bool HasValue => X != null || Y != null;

        public IEnumerable<SnapLine> SnapLines { get; }

    }
}
