// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ValueViewModel<T>: a view model that holds one value
// (for ControlChartCoverageIntervalConfigurationViewModel).
namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public class ValueViewModel<T> : ViewModelBase
	{
		public ValueViewModel(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
