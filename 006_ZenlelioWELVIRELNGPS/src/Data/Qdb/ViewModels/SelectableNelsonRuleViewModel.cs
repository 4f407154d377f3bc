using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// A Nelson rule that can be ticked in a list, with its name and description.
	/// </summary>
	public class SelectableNelsonRuleViewModel : ViewModelBase<NelsonRuleType>
	{
		private bool _IsSelected;

		public SelectableNelsonRuleViewModel(NelsonRuleType rule, string description, string name)
			: base(rule)
		{
			Description = description;
			Name = name;
		}

		public string Description { get; }

		public string Name { get; }

		public bool IsSelected
		{
			get { return _IsSelected; }
			set { Set(ref _IsSelected, value); }
		}
	}
}
