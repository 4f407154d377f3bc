/*
 * Defines the contract that defect colour providers follow: a display name, a per-defect colour
 * lookup that may return null, and XML serialization in which Deserialize reports whether it
 * handled a node. It also declares a Changed event that setters raise through OnChanged. The
 * class-level attribute tells the property grid to edit providers through
 * DefectColorProviderPropertyViewModel and to refresh the editor on change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Defect.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
    [EditorProperty(PresenterType = typeof (DefectColorProviderPropertyViewModel),
            EntryType = EditorPropertyEntryType.Presenter, RefreshEditorOnChange = true)]
    public abstract class DefectColorProviderBase : ISerializable, IPropertyAdjust
    {
        [Browsable(false)]
        public abstract string Name { get; }

        public abstract Color? GetColor(DefectItem defect, Element parent);

        public abstract void Serialize(IWritableNode node);

        public abstract bool Deserialize(IReadableNode node);

        public event PropertyChangedEventHandler Changed;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to show or hide their own descriptors.
        /// </summary>
        public virtual void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
        }
    }
}
