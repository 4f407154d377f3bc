/*
 * Gives a property descriptor a sort order.
 */
namespace Zenlelio.WELVIREL.Globals {
	public interface ISortedPropertyDescriptor {
		int SortOrder { get; }
	}
}
