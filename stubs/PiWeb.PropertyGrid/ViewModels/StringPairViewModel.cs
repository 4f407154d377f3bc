// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.StringPairViewModel: one key and value
// pair of a dictionary editor.
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class StringPairViewModel : ViewModelBase
	{
		private string _Key;
		private string _Value;
		private bool _IsCommon;

		public StringPairViewModel(string key = null, string value = null)
		{
			_Key = key;
			_Value = value;
		}

		public string Key
		{
			get => _Key;
			set => Set(ref _Key, value);
		}

		public string Value
		{
			get => _Value;
			set => Set(ref _Value, value);
		}

		/// <summary>True when all edited objects hold the pair.</summary>
		public bool IsCommon
		{
			get => _IsCommon;
			set => Set(ref _IsCommon, value);
		}
	}
}
