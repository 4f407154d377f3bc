// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.IPropertyMetadata: settings that an
// editor of a property reads, such as the default value.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public interface IPropertyMetadata
	{
		object Default { get; set; }

		bool HasDefault { get; }
	}
}
