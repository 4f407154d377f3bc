/*
 * Decides which pages are shown in a page list. It holds three PageNameFilter criteria (group,
 * name, tag), an optional measured-data selector, a flag for flagged pages, and a set of page
 * descriptions that are always admitted. FilterPages runs each page through a fixed order of
 * checks. UnionWith merges another filter into this one, and Repair resets name filters that match
 * every page name. Property setters raise Changed: the first five only when the value differs,
 * AdditionalPages every time it is set. Serialize and Deserialize persist the state, and
 * Deserialize also reads the older "Visible…" list elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
	public class PageFilter : IExtendedSerializable, ICloneable
	{
		/// <summary>
		/// Shared default instance, created with no fields set.
		/// </summary>
		public static readonly PageFilter Empty = new PageFilter();

		/// <summary>
		/// A null field stands for PageNameFilter.Empty, because the getters replace null lazily;
		/// assigning null is how Repair and BeginDeserialization reset a filter.
		/// </summary>
		private PageNameFilter _GroupFilter;
		private PageNameFilter _NameFilter;
		private PageNameFilter _TagFilter;
		private MeasuredDataPageSelector? _MeasuredDataPageSelector;
		/// <summary>
		/// Page descriptions compared case-insensitively; FilterPage admits these pages ahead of
		/// every check except the disposed check.
		/// </summary>
		private readonly HashSet<string> _AdditionalPages = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
		private bool _FilterFlaggedPages;

		public event EventHandler Changed;

		public PageNameFilter GroupFilter
		{
			get => _GroupFilter ?? ( _GroupFilter = PageNameFilter.Empty );
			set
			{
				// The static object.Equals treats null and null as equal, so resetting an
				// already-null field raises no event.
				if ( Equals( _GroupFilter, value ) )
					return;

				_GroupFilter = value;
				OnChanged();
			}
		}

		public PageNameFilter NameFilter
		{
			get => _NameFilter ?? ( _NameFilter = PageNameFilter.Empty );
			set
			{
				if ( Equals( _NameFilter, value ) )
					return;

				_NameFilter = value;
				OnChanged();
			}
		}

		public PageNameFilter TagFilter
		{
			get => _TagFilter ?? ( _TagFilter = PageNameFilter.Empty );
			set
			{
				if ( Equals( _TagFilter, value ) )
					return;

				_TagFilter = value;
				OnChanged();
			}
		}

		public MeasuredDataPageSelector? PageSelector
		{
			get => _MeasuredDataPageSelector;
			set
			{
				if ( _MeasuredDataPageSelector == value )
					return;

				_MeasuredDataPageSelector = value;
				OnChanged();
			}
		}

		public bool FilterFlaggedPages
		{
			get => _FilterFlaggedPages;
			set
			{
				if ( _FilterFlaggedPages == value )
					return;

				_FilterFlaggedPages = value;
				OnChanged();
			}
		}

		public IEnumerable<string> AdditionalPages
		{
			get => _AdditionalPages;
			set
			{
				// The set is cleared and refilled in place, and Changed fires even when the
				// contents are the same; null leaves the set empty.
				_AdditionalPages.Clear();
				if ( value != null )
					_AdditionalPages.UnionWith( value );

				OnChanged();
			}
		}

		/// <summary>
		/// AdditionalPages is not counted here, because it only widens what is shown.
		/// </summary>
		public bool HasFilters =>
			NameFilter.IsActive ||
			TagFilter.IsActive ||
			GroupFilter.IsActive ||
			PageSelector.HasValue ||
			FilterFlaggedPages;

		private void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		public IEnumerable<Page> FilterPages( IEnumerable<Page> allPages, FlaggedPages flaggedPages = null, bool ignoreVisibleProperty = false )
		{
			return allPages.Where( p => FilterPage( p, flaggedPages, ignoreVisibleProperty ) );
		}

		/// <summary>
		/// The order of checks decides the result. Once flagged filtering is on and at least one
		/// page is flagged, IsFlagged alone decides, and the group, name, tag and measured-data
		/// checks are skipped. For example, a flagged page whose group is hidden still passes.
		/// </summary>
		private bool FilterPage( Page p, FlaggedPages flaggedPages, bool ignoreVisibleProperty )
		{
			// filter out deleted pages
			if ( p.IsDisposed )
				return false;

			//do not filter specific pages
			if ( !string.IsNullOrEmpty( p.PageDescription ) && AdditionalPages.Contains( p.PageDescription ) )
				return true;

			if ( p.IsFollowingPage )
				return false;

			if ( !p.Visible && !ignoreVisibleProperty )
				return false;

			if ( FilterFlaggedPages && flaggedPages != null && flaggedPages.HasFlaggedPages )
				return flaggedPages.IsFlagged( p );

			if ( !GroupFilter.IsVisible( p.Group ) )
				return false;

			if ( !NameFilter.IsVisible( p.PageDescription ) )
				return false;

			// A page with no keyword list passes null here, so PageNameFilter.IsVisible decides
			// that case.
			if ( !TagFilter.IsVisible( p.KeywordList?.Values?.ToArray() ) )
				return false;

			return FilterByMeasuredData( p );
		}

		private bool FilterByMeasuredData( Page page )
		{
			return FilterByMeasuredData( page, PageSelector );
		}

		/// <summary>
		///   Checks whether the given page can be seen in the given <see cref="MeasuredDataPageSelector" />.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <param name="selector"> The selection to check in. </param>
		/// <returns> True for success, otherwise false. </returns>
		public static bool FilterByMeasuredData( Page page, MeasuredDataPageSelector? selector )
		{
			// Pages whose DataState is not HasData pass, and so does every page when no selector
			// is set.
			if ( page.DataState != PageDataState.HasData || !selector.HasValue )
				return true;

			// Status is read from the base page, so a generated page is judged by its parent
			// page's status.
			var basePage = page.GetBasePage();

			var show = false;

			switch ( selector.Value )
			{
				case MeasuredDataPageSelector.PagesWithMeasData:
					// Each case uses >= so that any flag at or above the threshold in the enum's
					// order passes. An unlisted selector value leaves show false.
					show = basePage.PageStatus.Flag >= Data.PageStatus.PageStatusFlag.Ok;
					break;
				case MeasuredDataPageSelector.PagesWithWarnings:
					show = basePage.PageStatus.Flag >= Data.PageStatus.PageStatusFlag.Warning;
					break;
				case MeasuredDataPageSelector.PagesWithWarningsLastMeasurement:
					show = basePage.LastMeasurementPageStatus.Flag >= Data.PageStatus.PageStatusFlag.Warning;
					break;
				case MeasuredDataPageSelector.PagesWithErrors:
					show = basePage.PageStatus.Flag >= Data.PageStatus.PageStatusFlag.Error;
					break;
				case MeasuredDataPageSelector.PagesWithErrorsLastMeasurement:
					show = basePage.LastMeasurementPageStatus.Flag >= Data.PageStatus.PageStatusFlag.Error;
					break;
			}

			return show;
		}

		/// <summary>
		/// Changes no state and only raises Changed, so that listeners re-apply the filter.
		/// </summary>
		public void FilterPages()
		{
			OnChanged();
		}

		/// <summary>
		/// Each name filter is merged through PageNameFilter.UnionWith, using names collected from
		/// both page arrays. PageSelector and FilterFlaggedPages are not merged.
		/// </summary>
		public void UnionWith( PageFilter filter, Page[] allPages, Page[] allOtherPages )
		{
			if ( filter == null )
				return;

			NameFilter = NameFilter.UnionWith( filter.NameFilter, GetNames( allPages ), GetNames( allOtherPages ) );
			GroupFilter = GroupFilter.UnionWith( filter.GroupFilter, GetGroups( allPages ), GetGroups( allOtherPages ) );
			TagFilter = TagFilter.UnionWith( filter.TagFilter, GetTags( allPages ), GetTags( allOtherPages ) );

			if ( filter.AdditionalPages.Any() )
				AdditionalPages = AdditionalPages.Concat( filter.AdditionalPages ).Distinct().ToArray();
		}

		private HashSet<string> GetNames( IEnumerable<Page> pages )
		{
			// Only visible pages with a non-empty value contribute, and duplicates collapse
			// case-insensitively. GetGroups and GetTags follow the same pattern.
			return new HashSet<string>(
				pages.Where( s => !string.IsNullOrEmpty( s.PageDescription ) && s.Visible ).Select( p => p.PageDescription ),
				StringComparer.OrdinalIgnoreCase
			);
		}

		private HashSet<string> GetGroups( IEnumerable<Page> pages )
		{
			return new HashSet<string>(
				pages.Where( s => !string.IsNullOrEmpty( s.Group ) && s.Visible ).Select( p => p.Group ),
				StringComparer.OrdinalIgnoreCase
			);
		}

		private HashSet<string> GetTags( IEnumerable<Page> pages )
		{
			return new HashSet<string>(
				pages.Where( s => s.KeywordList != null && s.Visible ).SelectMany( p => p.KeywordList.Values ),
				StringComparer.OrdinalIgnoreCase
			);
		}

		/// <summary>
		/// Resets a filter to null, which means Empty, when its visible names equal the full set
		/// taken from all pages. For example, the visible groups {A, b} against page groups {a, B}
		/// match, so GroupFilter is cleared. The count test is a cheap early exit before SetEquals.
		/// </summary>
		public void Repair( PageCollection pages )
		{
			if ( NameFilter.IsActive )
			{
				var uniquePageNames = GetNames( pages.AllPages );
				var filteredPageNames = new HashSet<string>( NameFilter.VisibleNames, StringComparer.OrdinalIgnoreCase );
				if ( uniquePageNames.Count == filteredPageNames.Count && uniquePageNames.SetEquals( filteredPageNames ) )
					NameFilter = null;
			}

			if ( GroupFilter.IsActive )
			{
				var uniqueGroupNames = GetGroups( pages.AllPages );
				var filteredGroupNames = new HashSet<string>( GroupFilter.VisibleNames, StringComparer.OrdinalIgnoreCase );
				if ( uniqueGroupNames.Count == filteredGroupNames.Count && uniqueGroupNames.SetEquals( filteredGroupNames ) )
					GroupFilter = null;
			}

			if ( TagFilter.IsActive )
			{
				var uniqueTags = GetTags( pages.AllPages );
				var visibleTags = new HashSet<string>( TagFilter.VisibleNames, StringComparer.OrdinalIgnoreCase );
				if ( uniqueTags.Count == visibleTags.Count && uniqueTags.SetEquals( visibleTags ) )
					TagFilter = null;
			}
		}

		public override bool Equals( object obj )
		{
			// The counts are compared before the set comparison, so sets of different size fail
			// without running SetEquals.
			if ( obj is PageFilter filter )
			{
				if ( filter.PageSelector == PageSelector &&
					Equals( filter.NameFilter, NameFilter ) &&
					Equals( filter.GroupFilter, GroupFilter ) &&
					Equals( filter.TagFilter, TagFilter ) &&
					filter._AdditionalPages.Count == _AdditionalPages.Count &&
					filter.FilterFlaggedPages == FilterFlaggedPages )
					return _AdditionalPages.SetEquals( filter.AdditionalPages );
			}

			return false;
		}

		public override int GetHashCode()
		{
			// XOR combines the parts, and AdditionalPages adds only its count, so equal sets hash
			// alike in any order. PageSelector is left out, which still keeps equal filters
			// hashing equal.
			return
				NameFilter.GetHashCode() ^
				GroupFilter.GetHashCode() ^
				TagFilter.GetHashCode() ^
				_AdditionalPages.Count ^
				FilterFlaggedPages.GetHashCode();
		}

		public object Clone()
		{
			return InMemorySnapshot.Clone<PageFilter>( this, null );
		}

		#region Serialization

		public void Serialize( IWritableNode node )
		{
			// Inactive filters, a null selector and an empty AdditionalPages set are not written.
			// FilterFlaggedPages is always written.
			if ( NameFilter.IsActive )
			{
				node.PushNode( nameof( NameFilter ) );
				NameFilter.Serialize( node );
				node.PopNode();
			}

			if ( GroupFilter.IsActive )
			{
				node.PushNode( nameof( GroupFilter ) );
				GroupFilter.Serialize( node );
				node.PopNode();
			}

			if ( TagFilter.IsActive )
			{
				node.PushNode( nameof( TagFilter ) );
				TagFilter.Serialize( node );
				node.PopNode();
			}

			if ( _MeasuredDataPageSelector != null )
				node.WriteEnumElement( nameof( MeasuredDataPageSelector ), _MeasuredDataPageSelector.Value );

			if ( _AdditionalPages.Count > 0 )
			{
				node.PushNode( nameof( AdditionalPages ) );
				foreach ( var name in _AdditionalPages )
					node.WriteStringElement( "AdditionalPage", name );

				node.PopNode();
			}

			node.WriteBooleanElement( nameof( FilterFlaggedPages ), _FilterFlaggedPages );
		}

		public bool Deserialize( IReadableNode node )
		{
			// Returns true for each node name handled here, and false so the caller can treat
			// other nodes itself.
			switch ( node.Name )
			{
				case nameof( GroupFilter ):
				{
					var groupFilter = new PageNameFilter();
					node.Deserialize( groupFilter );

					// An inactive filter is dropped, which leaves the null set by
					// BeginDeserialization.
					if ( groupFilter.IsActive )
						GroupFilter = groupFilter;
					return true;
				}
				case nameof( NameFilter ):
				{
					var nameFilter = new PageNameFilter();
					node.Deserialize( nameFilter );

					if ( nameFilter.IsActive )
						NameFilter = nameFilter;
					return true;
				}
				case nameof( TagFilter ):
				{
					var tagFilter = new PageNameFilter();
					node.Deserialize( tagFilter );

					if ( tagFilter.IsActive )
						TagFilter = tagFilter;
	
					return true;
				}
				case nameof( MeasuredDataPageSelector ):
					// Assigning the fields directly skips Changed.
					_MeasuredDataPageSelector = node.ReadEnumElement<MeasuredDataPageSelector>();
					return true;
				case nameof( AdditionalPages ):
					_AdditionalPages.UnionWith( node.ReadStringElementList() );
					return true;
				case nameof( FilterFlaggedPages ):
					_FilterFlaggedPages = node.ReadBooleanElement();
					return true;
				// Older elements store plain name lists. An empty list becomes null, so the filter
				// stays Empty.
				case "VisibleGroups":
				case "VisiblePageNames":
				case "VisibleKeywords":
					var hashSet = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
					hashSet.UnionWith( node.ReadStringElementList() );
					var pageNameFilter = hashSet.Count == 0 ? null : new PageNameFilter( hashSet );

					switch ( node.Name )
					{
						case "VisibleGroups":
							GroupFilter = pageNameFilter;
							break;
						case "VisiblePageNames":
							NameFilter = pageNameFilter;
							break;
						case "VisibleKeywords":
							TagFilter = pageNameFilter;
							break;
					}

					return true;
			}

			return false;
		}

		/// <summary>
		/// Resets everything except _FilterFlaggedPages before the nodes are read. The setters may
		/// raise Changed if a filter was not already null.
		/// </summary>
		public void BeginDeserialization( Version version )
		{
			GroupFilter = null;
			NameFilter = null;
			TagFilter = null;
			_MeasuredDataPageSelector = null;
			_AdditionalPages.Clear();
		}

		public void EndDeserialization( Version version )
		{
		}

		#endregion
	}
}
