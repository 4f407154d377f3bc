using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	/// <summary>
	/// One point-state filter of <see cref="FilterSelectionViewModel"/>: its name, the state bits it
	/// covers, how many points carry them and whether those points are shown.
	/// </summary>
	public class FilterViewModel : ViewModelBase
	{
		private bool _IsEnabled;
		private bool _IsVisible;
		private int _ValueCount;

		public FilterViewModel(string name, int value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		/// <summary>
		/// The bit mask of point states that this filter hides when it is not visible.
		/// </summary>
		public int Value { get; }

		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { Set(ref _IsEnabled, value); }
		}

		public bool IsVisible
		{
			get { return _IsVisible; }
			set { Set(ref _IsVisible, value); }
		}

		public int ValueCount
		{
			get { return _ValueCount; }
			set { Set(ref _ValueCount, value); }
		}
	}
}
