/*
 * Pairs a ushort key with an optional change limit, which may be null, all set by the constructor.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public struct DataBindingWarningAttribute
	{
		public ushort Key;
		public double? ChangeLimit;

		public DataBindingWarningAttribute(ushort key, double? changeLimit)
		{
			this.Key = key;
			this.ChangeLimit = changeLimit;
		}
	}
}
