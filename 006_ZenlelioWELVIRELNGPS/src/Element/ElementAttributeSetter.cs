using System.Diagnostics;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Sets attributes for an <see cref="Element"/>.
    /// </summary>
    /// <typeparam name="TElement">Type of the element.</typeparam>
    /// <typeparam name="TData">Type of the data.</typeparam>
    public abstract class ElementAttributeSetter<TElement, TData> where TElement : Element
    {
        /// <summary>
        /// Called when attributes are set.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="data">The data.</param>
        protected abstract void OnSetAttributes( TElement element, TData data );

        /// <summary>
        /// Sets attributes for the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="data">The data.</param>
        [DebuggerStepThrough]
        public void SetAttributes( TElement element, TData data )
        {
            // Template method: callers use this public entry point while subclasses supply the
            // typed work. No null check is made here, so each override decides how to treat a null
            // element or data.
            OnSetAttributes( element, data );
        }
    }
}
