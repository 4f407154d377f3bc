using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    ///     This attribute declares the given floating view and view model for this element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FloatyAttribute : Attribute
    {
        /// <summary>
        ///     Creates a new instance of FloatyAttribute.
        /// </summary>
        public FloatyAttribute(Type viewType, Type viewModelType)
        {
            // Neither type is checked here. Both are stored as given, including null; the view is
            // meant to use an instance of ViewModelType as its data context.
            ViewType = viewType;
            ViewModelType = viewModelType;
        }

        /// <summary>
        ///     Data view type that uses the ViewModel instance as a datacontext.
        /// </summary>
        public Type ViewType { get; }

        /// <summary>
        ///     Type of ViewModel this view is bound to.
        /// </summary>
        public Type ViewModelType { get; }
    }
}
