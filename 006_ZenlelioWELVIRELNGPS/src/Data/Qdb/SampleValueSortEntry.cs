/*
 * Pairs a ushort key with a sort mode, both settable properties.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public struct SampleValueSortEntry
	{
		#region Properties

		public ushort Key { get; set; }

		public SampleValuesSortMode SortMode { get; set; }

		#endregion
	}
}
