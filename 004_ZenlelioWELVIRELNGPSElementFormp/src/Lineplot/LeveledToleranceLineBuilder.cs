using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot
{
    /// <summary>
    /// Builds the line of one tolerance limit along a line plot as level steps: the limit of a
    /// point holds until the next point, where the line steps to that point's limit.
    /// </summary>
    public class LeveledToleranceLineBuilder
    {
        private readonly List<LineSegment> _Segments = new List<LineSegment>();
        private Point? _LastPoint;

        /// <summary>
        /// Continues the current line to the point (X position, Y limit).
        /// </summary>
        public void AddPoint(Point point)
        {
            if (_LastPoint.HasValue)
            {
                var last = _LastPoint.Value;
                var level = new Point(point.X, last.Y);
                _Segments.Add(new LineSegment(last, level));
                if (level != point)
                {
                    _Segments.Add(new LineSegment(level, point));
                }
            }

            _LastPoint = point;
        }

        /// <summary>
        /// Moves on to the position without drawing: the current line ends there.
        /// </summary>
        public void MoveTo(double x)
        {
            FinishLineSegment();
        }

        /// <summary>
        /// Ends the current line; the next point starts a new one.
        /// </summary>
        public void FinishLineSegment()
        {
            _LastPoint = null;
        }

        public IReadOnlyList<LineSegment> GetSegments()
        {
            return _Segments;
        }
    }
}
