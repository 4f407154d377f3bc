using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// A class which holds information about an changed attribute value.
    /// </summary>
    public class AttributeValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValueChangedEventArgs"/> class.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public AttributeValueChangedEventArgs(AttributeValueViewModel attribute)
        {
            // The attribute is stored as given and may be null; no check is made.
            Attribute = attribute;
        }

        /// <summary>
        /// Gets the <see cref="AttributeValueViewModel"/>.
        /// </summary>
        public AttributeValueViewModel Attribute { get; }
    }
}
