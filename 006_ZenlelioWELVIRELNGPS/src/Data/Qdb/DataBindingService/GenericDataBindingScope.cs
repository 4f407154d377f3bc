namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// Determines who to deal with characteristic filtering for the generic data binding service.
    /// CurrentPage: While current page is this page return the generic data binding; if current page is a different page, return full ams
    /// AllPages: For all pages in the ams return the generic data binding
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum GenericDataBindingScope
    {
        /// <summary>
        /// Applies the generic binding only while this page is current; other pages get the full
        /// AMS.
        /// </summary>
        CurrentPage,

        /// <summary>
        /// Applies the generic binding on every page.
        /// </summary>
        AllPages
    }
}
