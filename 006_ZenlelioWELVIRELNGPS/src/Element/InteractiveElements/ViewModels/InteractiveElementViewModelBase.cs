/*
 * Base view model bound to one interactive element. The constructor rejects null, keeps the
 * element as Model and takes AutomationId from its ID; subclasses supply both navigation methods.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
    using Zenlelio.WELVIREL.PiWeb.Common.Util;

    public abstract class InteractiveElementViewModelBase<T> : InteractiveElementEditorViewModelBase, INavigation
        where T : InteractiveElement
    {
        protected InteractiveElementViewModelBase(T element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            Model = element;
            // Read once here, so a later change to the element's ID does not change AutomationId.
            AutomationId = Model.ID.ToString();
        }

        public T Model { get; }

        public string AutomationId { get; }

        public abstract bool NavigateTo();

        public abstract bool NavigateFrom(bool closing);
    }
}
