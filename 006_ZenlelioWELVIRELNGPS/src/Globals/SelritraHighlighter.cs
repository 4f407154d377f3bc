/*
 * Holds the points to highlight and calls the handler given to the constructor on every
 * assignment, including null or an unchanged value; without a handler the points are just stored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    public class SelritraHighlighter
    {
        private readonly EventHandler _HighlightHandler;

        private IEnumerable<Point3D> _HighlightedPoints;

        public SelritraHighlighter(EventHandler highlightHandler)
        {
            _HighlightHandler = highlightHandler;
        }

        public IEnumerable<Point3D> HighlightedPoints
        {
            get => _HighlightedPoints;
            set
            {
                _HighlightedPoints = value;

                _HighlightHandler?.Invoke(this, EventArgs.Empty);
            }
        }

    }
}
