/*
 * Holds a catalog-typed attribute value and offers the catalog's entries as view models.
 * Modifications are tracked by entry key rather than by entry instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class CatalogAttributeValueViewModel : ReferenceTypeAttributeValueViewModel<CatalogEntry>, IComparable<CatalogAttributeValueViewModel>
	{
		public Configuration Configuration { get; }

		public CatalogAttributeValueViewModel(ushort key, object value, Catalog catalog, Configuration configuration) : base(key, value)
		{
			Catalog = catalog;
			// A catalog without entries gives an empty list; the catalog itself must not be null,
			// because its entries are read here.
			Entries = Catalog.CatalogEntries?.Select(e => new EquatableCatalogEntryViewModel(e, configuration)).ToList() ??
					  new List<EquatableCatalogEntryViewModel>();
			Configuration = configuration;
		}

		public IReadOnlyList<EquatableCatalogEntryViewModel> Entries { get; }

		/// <summary>
		/// -1 stands for no entry.
		/// </summary>
		public short ValueKey => TypedValue?.Key ?? -1;
		public Catalog Catalog { get; }

		public EquatableCatalogEntryViewModel ValueViewModel
		{
			get => TypedValue != null
				? new EquatableCatalogEntryViewModel(TypedValue, Configuration)
				: null;
			set => TypedValue = value?.Model;
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();

			RaisePropertyChanged(nameof(ValueKey));
		}

		public int CompareTo(CatalogAttributeValueViewModel other)
		{
			// Using == on object compares references, so only the same instance, or two nulls,
			// counts as equal here.
			if (Value == other?.Value)
			{
				return 0;
			}

			// Null and DBNull sort before any value; other values compare by ordinal string, so
			// "10" sorts before "9".
			if (Value == null || Value == DBNull.Value)
			{
				return -1;
			}

			if (other?.Value == null || other?.Value == DBNull.Value)
			{
				return 1;
			}

			return StringComparer.Ordinal.Compare(Value.ToString(), other.Value.ToString());
		}

		protected override void CheckForModifications()
		{
			// Because keys are compared, a different entry instance with the same key counts as
			// unchanged, and so does having no value on both sides (-1 and -1).
			var initialKey = (InitialValue as CatalogEntry)?.Key ?? -1;
			var typedValueKey = TypedValue?.Key ?? -1;
			SyncState = Equals(initialKey, typedValueKey)
				? DataChange.Unchanged
				: DataChange.Modified;
		}
	}
}
