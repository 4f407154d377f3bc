using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Class for Straight Line segment feature
    /// </summary>
    public class LineSegment
    {
        #region Construction

        /// <summary>
        /// Create new straight line segment feature
        /// </summary>
        /// <param name="start">Start point</param>
        /// <param name="stop">End point</param>
        public LineSegment(Point start, Point stop)
        {
            // Point is a value type, so the segment keeps its own copies; as both properties are
            // get-only, the segment cannot change after construction.
            Start = start;
            // Nothing is checked here, so Stop may equal Start, giving a zero-length segment.
            Stop = stop;
        }

        #endregion

        #region Data Properties

        /// <summary>
        /// Starting point of the straight line segment
        /// </summary>
        public Point Start { get; }

        /// <summary>
        /// End point of the straight line segment
        /// </summary>
        public Point Stop { get; }
        #endregion
    }
}
