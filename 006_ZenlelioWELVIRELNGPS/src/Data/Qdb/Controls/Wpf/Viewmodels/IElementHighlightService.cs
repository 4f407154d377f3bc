namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using Zenlelio.WELVIREL.NGPS.Globals;

    /// <summary>
    /// An interface for a highlighting service that can highlight elements in the ams.
    /// </summary>
    public interface IElementHighlightService
    {
        #region Methods

        /// <summary>
        /// Highlights the specified elements.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="jumpToPage">if set to <c>true</c> the visible page will be changed to have the selected items in the center of the window.</param>
        void Highlight(IEnumerable<HighlightInfo> elements, bool jumpToPage = true);

        /// <summary>
        /// Highlights whole AMS layers instead of single elements; this overload has no jumpToPage
        /// option.
        /// </summary>
        void Highlight(IEnumerable<AmsLayer> amsLayers);

        #endregion
    }
}
