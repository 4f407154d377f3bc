namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels
{
	/// <summary>
	/// What the volume view shows: nothing loaded, the volume, or its load error.
	/// </summary>
	public enum VolumeElementState
	{
		Empty,
		Loaded,
		Error,
	}
}
