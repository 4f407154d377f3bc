using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Layout;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// A page of a report that is shown for interaction. Elements that name values after the
	/// measurements they come from (the CAD deviation analysis) do so only on such a page.
	/// </summary>
	public class InteractiveReport : Page
	{
		public InteractiveReport( ILayoutProvider layoutProvider, IDataBindingRepairer dataBindingRepairer )
			: base( layoutProvider, dataBindingRepairer )
		{
		}
	}
}
