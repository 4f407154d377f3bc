using System;

namespace Zenlelio.WELVIREL.NGPS
{
    /// <summary>
    ///     Contains information for updating pages.
    /// </summary>
    public class UpdateDataEventArgs : EventArgs
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="UpdateDataEventArgs" /> class.
        /// </summary>
        /// <param name="pages">the pages to update</param>
        /// <param name="updateMode">sets the update level</param>
        public UpdateDataEventArgs(Page[] pages, PageUpdateMode updateMode)
        {
            // The array is stored as given, not copied, so changes made by the caller remain
            // visible to handlers.
            Pages = pages;
            UpdateMode = updateMode;
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Gets the pages to update.
        /// </summary>
        public Page[] Pages { get; }

        /// <summary>
        ///     Gets the update level.
        /// </summary>
        public PageUpdateMode UpdateMode { get; }

        #endregion
    }
}
