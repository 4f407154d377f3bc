using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute bound to a element to add specified popup menu to ReportSection.
    /// Add the best position and mark if the item is a TopMostPopup or needs to be separated
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PopupMenuAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PopupMenuAttribute"/> class.
        /// </summary>
        /// <param name="popupMenuType">The type of the PopupMenu.</param>
        /// <param name="topMostPopup">if set to <c>true</c> the Popup is a TopMostPopup.</param>
        /// <exception cref="ArgumentNullException">Type popupMenuType cannot be null.</exception>
        public PopupMenuAttribute(Type popupMenuType, bool topMostPopup = false)
        {
            // A null menu type is rejected when the attribute is constructed.
            if (popupMenuType == null)
            {
                throw new ArgumentNullException(nameof(popupMenuType));
            }

            // AllowMultiple is set, so one element can carry several menus, each with its own
            // Position, TopMostPopup and Separator.
            TopMostPopup = topMostPopup;
            PopupMenuType = popupMenuType;
        }

        /// <summary>
        /// Gets the type of the popup menu.
        /// </summary>
        /// <value>
        /// The type of the popup menu.
        /// </value>
        public Type PopupMenuType { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PopupMenuAttribute"/> is popup menu is in the top most popup list of the report section.
        /// </summary>
        /// <value>
        /// <c>true</c> if top most popup; otherwise, <c>false</c>.
        /// </value>
        public bool TopMostPopup { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public int Position { get; set; } = 0;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a separator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a separator; otherwise, <c>false</c>.
        /// </value>
        public bool Separator { get; set; } = true;

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Position 2 with the default Separator gives "2 - Ns.MyMenu (Separator)". With
            // TopMostPopup also set it gives "2 - Ns.MyMenu (TopMostPopup, Separator)". The
            // brackets are left out only when both flags are false.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(Position.ToString());
            builder.Append(" - ");
            builder.Append(PopupMenuType);
            if (TopMostPopup || Separator)
            {
                builder.Append(" (");
                if (TopMostPopup)
                {
                    builder.Append("TopMostPopup");
                }
                if (TopMostPopup && Separator)
                {
                    builder.Append(", ");
                }
                if (Separator)
                {
                    builder.Append("Separator");
                }
                builder.Append(")");
            }
            return builder.ToString();
        }
    }
}
