// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.IPropertyAdjust: an edited object that
// changes the descriptors read from its attributes before the editors are built.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public interface IPropertyAdjust
	{
		void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors);
	}
}
