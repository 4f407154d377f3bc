using System;
namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    ///     This attribute declares the runtime modifying view and corresponding view model for this Element
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RuntimeModifierAttribute : Attribute
    {

        /// <summary>
        ///     Creates a new instance of RuntimeModifierAttribute.
        /// </summary>
        public RuntimeModifierAttribute(Type viewModelType)
        {
            // Only the view model type is declared here. It is stored as given, without a type
            // check.
            ViewModelType = viewModelType;
        }

        /// <summary>
        ///     ViewModel type for runtime modification of this element
        /// </summary>
        public Type ViewModelType { get; }
    }
}
