using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// A catalog entry that can be ticked in a list, shown by its description.
	/// </summary>
	public class SelectableCatalogEntryViewModel : ViewModelBase<CatalogEntry>
	{
		private bool _IsSelected;

		public SelectableCatalogEntryViewModel(CatalogEntry entry, string description)
			: base(entry)
		{
			Name = description;
		}

		public string Name { get; }

		public bool IsSelected
		{
			get { return _IsSelected; }
			set { Set(ref _IsSelected, value); }
		}
	}
}
