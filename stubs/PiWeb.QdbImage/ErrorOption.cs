// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.QdbImage.ErrorOption: how a backup goes on after an item failed.
namespace Zenlelio.WELVIREL.PiWeb.QdbImage
{
	public enum ErrorOption
	{
		/// <summary>Writes the item with what could be read.</summary>
		GenerateReplacement,
		/// <summary>Leaves the item out.</summary>
		Skip,
		/// <summary>Stops the backup.</summary>
		Abort,
		/// <summary>Tries the item again. (for the restore of the Qdb data provider)</summary>
		Retry,
		/// <summary>Another name for <see cref="Skip"/>.</summary>
		Ignore = Skip
	}
}
