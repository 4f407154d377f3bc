namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// An interface for classes that provide attribute values.
    /// </summary>
    public interface IAttributeValueProviderViewModel : ISyncState
    {
        #region Events

        /// <summary>
        /// Occurs when the item was initialized.
        /// </summary>
        event EventHandler<EventArgs> Initialized;

        /// <summary>
        /// Occurs when one of the attribute values changed.
        /// </summary>
        event EventHandler<AttributeValueChangedEventArgs> ValueChanged;

        #endregion

        #region Functions

        /// <summary>
        /// Gets the <see cref="AttributeValueViewModel" /> with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value.</returns>
        AttributeValueViewModel this[ushort key] { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the item type.
        /// </summary>
        Entity Type { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the read onlyness
        /// </summary>
        bool IsReadOnly { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the current instance contains a specified filter string.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="checkName">if set to <c>true</c>, the name is also checked.</param>
        /// <returns><c>true</c> if the value is contained, <c>false</c> otherwise.</returns>
        bool Contains(string filter, CultureInfo culture, bool checkName = true);

        /// <summary>
        /// Determines whether the current instance matches a specified regex.
        /// </summary>
        /// <param name="regex">The regex.</param>
        /// <param name="checkName">if set to <c>true</c>, the name is also checked.</param>
        /// <returns><c>true</c> if the value has a match, <c>false</c> otherwise.</returns>
        bool Matches(Regex regex, bool checkName = true);

        #endregion
    }
}
