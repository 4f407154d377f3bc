namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using GalaSoft.MvvmLight;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.Globals;

	/// <summary>
	/// Defines class <see cref="ElementFilter"/> that represents a filter for creating lists of elements for lists.
	/// </summary>
	public class ElementFilter : ObservableObject
	{
		#region + Attributes
		private Type[]             _ElementTypes;
		private CompoundLinkID[]   _SelectedElements;
		private LinkID?            _SelectedPage;
		private bool               _IsGlobal;

		/// <summary>
		/// The visible sets match names case-insensitively, and setting null just clears them.
		/// </summary>
		private readonly HashSet<string>   _VisibleGroups     = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string>   _VisiblePageNames  = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string>   _VisibleKeywords   = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		#endregion

		#region + Properties

		/// <summary>
		/// Gets or sets a value indicating whether this instance is global and ignores <see cref="SelectedElements"/> and
		/// <see cref="SelectedPage"/>.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is global; otherwise, <c>false</c>.
		/// </value>
		public bool IsGlobal
		{
			get => _IsGlobal;
			set => Set(ref _IsGlobal, value);
		}

		/// <summary>
		/// Gets or sets the type of the element.
		/// </summary>
		/// <value>
		/// The type of the element.
		/// </value>
		public Type[] ElementTypes
		{
			// An unset or empty type list falls back to a fresh copy of the defaults, so callers
			// never see an empty filter and edits to the returned array do not touch the defaults.
			get => _ElementTypes == null || _ElementTypes.Length == 0 ? DefaultElementTypes.ToArray() : _ElementTypes;
			set => Set(ref _ElementTypes, value);
		}

		/// <summary>
		/// Gets or sets the selected elements.
		/// </summary>
		/// <value>
		/// The selected elements.
		/// </value>
		public CompoundLinkID[] SelectedElements
		{
			get => _SelectedElements;
			set
			{
				// While global, selection changes are stored without raising PropertyChanged,
				// since a global filter ignores them.
				if (IsGlobal)
				{
					_SelectedElements = value;
					return;
				}
				Set(ref _SelectedElements, value);
			}
		}

		/// <summary>
		/// Gets or sets the selected page.
		/// </summary>
		/// <value>
		/// The selected page.
		/// </value>
		public LinkID? SelectedPage
		{
			get => _SelectedPage;
			set
			{
				if (IsGlobal)
				{
					_SelectedPage = value;
					return;
				}
				Set(ref _SelectedPage, value);
			}
		}

		/// <summary>
		/// Gets or sets the visible groups.
		/// </summary>
		/// <value>
		/// The visible groups.
		/// </value>
		public string[] VisibleGroups
		{
			get => _VisibleGroups.ToArray();
			set
			{
				_VisibleGroups.Clear();

				if (value != null)
				{
					_VisibleGroups.UnionWith(value);
				}

				RaisePropertyChanged(nameof(VisibleGroups));
			}
		}
		/// <summary>
		/// Gets or sets the name of the visible page.
		/// </summary>
		/// <value>
		/// The name of the visible page.
		/// </value>
		public string[] VisiblePageNames
		{
			get => _VisiblePageNames.ToArray();
			set
			{
				_VisiblePageNames.Clear();

				if (value != null)
				{
					_VisiblePageNames.UnionWith(value);
				}

				RaisePropertyChanged(nameof(VisiblePageNames));
			}
		}
		
		/// <summary>
        /// Gets or sets the visible keywords.
        /// </summary>
		/// <value>
		/// The visible keywords.
		/// </value>
		public string[] VisibleKeywords
		{
			get => _VisibleKeywords.ToArray();
			set
			{
				_VisibleKeywords.Clear();

				if (value != null)
				{
					_VisibleKeywords.UnionWith(value);
				}

				RaisePropertyChanged(nameof(VisibleKeywords));
			}
		}
		#endregion

		#region + FilterElements

		/// <summary>
		/// The default element types
		/// </summary>
		public static readonly IEnumerable<Type> DefaultElementTypes = new Type[]
		{
			typeof( ICadElement ),
		};

		/// <summary>
		/// Filters the elements according to the filter settings.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="ct">The cancellation token.</param>
		/// <returns>Returns a list of filtered elements.</returns>
		public IList<Element> FilterElements(Report report, CancellationToken ct)
		{
			List<Element> elements = new List<Element>();
			if (report == null)
			{
				return elements;
			}

			// this filter means, if there are not selects for elements or the selected page is empty, then this results in a empty result
			if (!IsGlobal && SelectedElements == null && !SelectedPage.HasValue)
			{
				return elements;
			}

			foreach (Page page in report.Pages)
			{
				// A cancelled run returns an empty array, not the elements collected so far.
				if (ct.IsCancellationRequested)
				{
					return new Element[0];
				}

				// skip page if elements for single pages are selected before
				if (!IsGlobal
					&& (SelectedElements != null || SelectedPage.HasValue)
					&& SelectedPage.HasValue && !Equals(page.ID, SelectedPage.Value))
				{
					continue;
				}

				// if there are manual selected elements, this are the only elements we are interested in
				if (!IsGlobal && SelectedElements != null)
				{
					foreach (CompoundLinkID link in SelectedElements)
					{
						Element elem = ElementFinder.Find(page, link.ElementID);

						// Manually selected elements are checked against the default types, not
						// ElementTypes, so a narrower type list does not drop them.
						if (elem != null && DefaultElementTypes.Any(t => t.IsInstanceOfType(elem)))
						{
							elements.Add(elem);
						}
					}

					continue;
				}

				// otherwise we use all element from a page and filter by element type
				foreach (Element elem in ElementFinder.FindAll(page, true).Where(
					c => ElementTypes.Any(t => t.IsInstanceOfType(c))))
				{
					elements.Add(elem);
				}
			}

			return elements;
		}

		#endregion
	}
}
