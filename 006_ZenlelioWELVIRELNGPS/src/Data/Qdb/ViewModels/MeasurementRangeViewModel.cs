using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// Edits a measurement range of the advanced filter; every change is written straight into the
	/// range entry and announced, so the filter can refresh its preview.
	/// </summary>
	public class MeasurementRangeViewModel : ViewModelBase<AdvancedDataBindingFilter.MeasurementRangeEntry>
	{
		public MeasurementRangeViewModel(AdvancedDataBindingFilter.MeasurementRangeEntry model)
			: base(model)
		{
		}

		public MeasurementRangeType Type
		{
			get { return Model.Type; }
			set
			{
				if (Model.Type == value)
					return;

				Model.Type = value;
				RaisePropertyChanged();
			}
		}

		public int From
		{
			get { return Model.From; }
			set
			{
				if (Model.From == value)
					return;

				Model.From = value;
				RaisePropertyChanged();
			}
		}

		public int To
		{
			get { return Model.To; }
			set
			{
				if (Model.To == value)
					return;

				Model.To = value;
				RaisePropertyChanged();
			}
		}
	}
}
