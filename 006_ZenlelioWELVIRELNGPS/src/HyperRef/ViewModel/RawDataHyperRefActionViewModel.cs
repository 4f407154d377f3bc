/*
 * Exposes a raw-data action's type, entity and file name for editing, writing each change to the
 * model and notifying only when the value really changes. DisplayFileName is the file name with
 * variable expressions evaluated against the owner element, so a file name change also notifies
 * it.
 */
#region

using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

#endregion

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
	public class RawDataHyperRefActionViewModel : HyperRefActionViewModel<RawDataHyperRefAction>
	{
		#region Properties

		public RawDataHyperRefActionType Type
		{
			get => Model.Type;
			set
			{
				if ( Model.Type != value )
				{
					Model.Type = value;
					RaisePropertyChanged( nameof(Type) );
				}
			}
		}

		public RawDataEntity Entity
		{
			get => Model.Entity;
			set
			{
				if ( Model.Entity != value )
				{
					Model.Entity = value;
					RaisePropertyChanged( nameof(Entity) );
				}
			}
		}

		public string Filename
		{
			get => Model.Filename;
			set
			{
				if ( Model.Filename != value )
				{
					Model.Filename = value;
					RaisePropertyChanged( nameof(DisplayFileName) );
					RaisePropertyChanged( nameof(Filename) );
				}
			}
		}

		public string DisplayFileName => Model.EvaluateVariableExpression( OwnerElement, Filename );

		#endregion
	}
}
