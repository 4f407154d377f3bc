/*
 * Edits the application and its arguments for a shell-execute action. Each text is written to the
 * model on change, and its Display counterpart evaluates variable expressions against the owner
 * element, so every change notifies both the raw property and the display property.
 */
#region

using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

#endregion

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
	public class ShellExecuteHyperRefActionViewModel : HyperRefActionViewModel<ShellExecuteHyperRefAction>
	{
		#region Properties

		public string ApplicationText
		{
			get => Model.Application;
			set
			{
				if ( Model.Application != value )
				{
					Model.Application = value;
					RaisePropertyChanged( nameof(DisplayApplicationText) );
					RaisePropertyChanged( nameof(ApplicationText) );
				}
			}
		}

		public string DisplayApplicationText => Model.EvaluateVariableExpression( OwnerElement, ApplicationText );

		public string ArgumentText
		{
			get => Model.Arguments;
			set
			{
				if ( Model.Arguments != value )
				{
					Model.Arguments = value;
					RaisePropertyChanged( nameof(DisplayArgumentText) );
					RaisePropertyChanged( nameof(ArgumentText) );
				}
			}
		}

		public string DisplayArgumentText => Model.EvaluateVariableExpression( OwnerElement, ArgumentText );

		#endregion
	}
}
