using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Extension methods for <see cref="Element"/>.
    /// </summary>
    public static class ElementHelper
    {
        /// <summary>
        /// Checks if the given element supports changing its <see cref="DataBindingTags"/>.
        /// </summary>
        /// <param name="element">The element to check.</param>
        /// <returns>True, if the data binding of the element can be changed.</returns>
        public static bool CanChangeDatabinding(this Element element)
        {
            if (element == null)
                return false;

            // Page parts are never rebindable. Otherwise the type must allow multi-type changes
            // and its data tag mode must not be Disabled.
            var canChange = !(element is PagePart) && DataBindingExtensions.IsMultiTypeChangeAllowed(element.GetType()) &&
                            HandleDataTagAttribute.GetHandleDataTagMode(element.GetType()) != HandleDataTagMode.Disabled;
            if (canChange && element is Group group)
            {
                // A group additionally needs to be explorable.
                canChange = group.Explorable;
            }

            return canChange;
        }
    }
}
