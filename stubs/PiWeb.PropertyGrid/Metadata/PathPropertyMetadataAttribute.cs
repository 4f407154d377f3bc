// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.PathPropertyMetadataAttribute:
// settings of a file path editor.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public class PathPropertyMetadataAttribute : StringPropertyMetadataAttribute
	{
		/// <summary>The file dialog filter, e.g. "Images|*.png".</summary>
		public string Filter { get; set; }
	}
}
