/*
 * Wraps a SearchCriteriaFavorite so its name and description can be bound and edited. The setters
 * write straight through to the model and raise a change notification only when the value differs.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class QdbSearchCriteriaFavoriteViewModel : PiWeb.UI.Mvvm.ViewModelBase<SearchCriteriaFavorite>
	{
		#region Constructor

		public QdbSearchCriteriaFavoriteViewModel(SearchCriteriaFavorite model)
			: base(model)
		{

		}

		#endregion

		#region Input properties

		public string Name
		{
			get { return Model.Name; }
			set
			{
				// String == is ordinal, so a change in case alone still counts as a change.
				if (Model.Name == value)
					return;

				Model.Name = value;
				RaisePropertyChanged(nameof(Name));
			}
		}

		public string Description
		{
			get { return Model.Description; }
			set
			{
				if (Model.Description == value)
					return;

				Model.Description = value;
				RaisePropertyChanged(nameof(Description));
			}
		}

		#endregion
	}
}
