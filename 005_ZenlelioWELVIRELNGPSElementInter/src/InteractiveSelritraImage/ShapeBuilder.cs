using System;
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    /// <summary>
    /// ShapeBuilder base class for creating the groups of shapes of a specific visualization.
    /// </summary>
    public abstract class ShapeBuilder : IShapeBuilder
    {
        /// <summary>
        /// Holds plot data helper instance to be used
        /// </summary>
        protected readonly CadPlotDataHelper PlotDataHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeBuilder"/> class.
        /// </summary>
        /// <param name="plotDataHelper"></param>
        protected ShapeBuilder(CadPlotDataHelper plotDataHelper)
        {
            // Subclasses may check this value for null; the base class takes it as given.
            this.PlotDataHelper = plotDataHelper;
        }

        /// <summary>
        /// Calculates the color of the passed point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The calculated color.</returns>
        public abstract Color GetColor(CadPlotDataHelper.CadPointDataItem point);

        #region Implementation of IShapeBuilder

        /// <summary>
        /// Builds the shapes for the visualization.
        /// </summary>
        /// <returns>The shapes as a collection of shape groups.</returns>
        public abstract IEnumerable<SceneGroup> Build();
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Releases all resources used by this <see cref="ShapeBuilder"/> instance.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
