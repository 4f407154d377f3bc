using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// Represents an element in the catalog list.
	/// </summary>
	public class CatalogEntryViewModel : ViewModelBase<CatalogEntry>
	{
		/// <summary>
		/// Constructor with donated data object.
		/// </summary>
		/// <param name="entry">Instance of <see cref="CatalogEntry"/></param>
		public CatalogEntryViewModel(CatalogEntry entry) : base(entry)
		{
			// Name and Key are copied once here and never refreshed, so later changes to the
			// wrapped entry do not show up. A null entry throws at this line.
			Name = entry.ToString();
			Key = entry.Key;
		}

		/// <summary>
		/// Gets the name of the <see cref="CatalogEntry"/>
		/// </summary>
		public String Name{ get; }

		/// <summary>
		/// Gets the key of the <see cref="CatalogEntry"/>
		/// </summary>
		public Int16 Key {get;}
	}
}
