// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.INumericPropertyMetadata: range,
// step and formats of a numeric editor.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public interface INumericPropertyMetadata : IPropertyMetadata
	{
		double MinValue { get; }

		double MaxValue { get; }

		string Format { get; }

		string EditFormat { get; }

		double Step { get; }
	}
}
