/*
 * Report raises UpdateDataStarted with Prepare first and then with Update.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public enum PageUpdateMode {
		Prepare,
		Update
	}
}
