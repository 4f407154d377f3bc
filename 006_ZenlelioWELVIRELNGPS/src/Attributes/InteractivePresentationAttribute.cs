using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute declares the interactive presentation view associated with the specified element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InteractivePresentationAttribute : Attribute
    {
        /// <summary>
        /// The view model type is stored unchecked and can be replaced later through the public
        /// setter.
        /// </summary>
        public InteractivePresentationAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        /// <summary>
        /// Gets or sets the type of the associated view model.
        /// </summary>
        public Type ViewModelType { get; set; }
    }
}
