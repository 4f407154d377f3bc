/*
 * Marks a class as a hyper reference configuration editor, holding a view model type that must
 * derive from HyperRefActionViewModel and an optional view type.
 */
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    ///     Attribute to define a type as a HyperRefConfigurationEditor with an associated ViewModel type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HyperRefConfigurationEditorAttribute : Attribute
    {
        public HyperRefConfigurationEditorAttribute(Type viewModelType, Type viewType = null)
        {
            // A null viewModelType also fails this check, since IsAssignableFrom returns false for
            // null.
            if (!typeof(HyperRefActionViewModel).IsAssignableFrom(viewModelType))
            {
                throw new ArgumentException("The type must derive from Zenlelio.WELVIREL.NGPS.HyperRef.HyperRefActionViewModel!");
            }

            ViewModelType = viewModelType;

            // Left null when no view type is passed.
            ViewType = viewType;
        }

        public Type ViewModelType { get; }

        public Type ViewType { get; }
    }
}
