/*
 * Exposes the navigation type of a simple navigation action for editing, writing changes to the
 * model and raising a notification only when the value differs.
 */
#region

using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

#endregion

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
	public class SimpleNavigationHyperRefActionViewModel : HyperRefActionViewModel<SimpleNavigationHyperRefAction>
	{
		#region Properties

		public SimpleNavigationType NavigationType
		{
			get => Model.NavigationType;
			set
			{
				if ( Model.NavigationType != value )
				{
					Model.NavigationType = value;
					RaisePropertyChanged( nameof(NavigationType) );
				}
			}
		}

		#endregion
	}
}
