/*
 * Decides which named pages are visible. An inactive filter shows everything, and an active one
 * shows only the names in its case-insensitive set. Filters can be merged, compared by their
 * contents, and written to or read from XML; deserialization clears the set before the elements
 * are read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
	public class PageNameFilter : IExtendedSerializable
	{
		public string[] VisibleNames => _VisibleNames.ToArray();

		public bool IsActive { get; private set; }

		public static readonly PageNameFilter Empty = new PageNameFilter();

		readonly HashSet<string> _VisibleNames = new HashSet<string>( StringComparer.OrdinalIgnoreCase );

		public PageNameFilter()
		{
			IsActive = false;
		}

		public PageNameFilter( IEnumerable<string> visibleNames )
		{
			_VisibleNames.UnionWith( visibleNames );
			IsActive = true;
		}

		public bool IsVisible( string name )
		{
			// A null or empty name counts as visible even under an active filter, and so does a
			// null or empty name array below.
			return !IsActive
				|| string.IsNullOrEmpty( name )
				|| _VisibleNames.Contains( name );
		}

		public bool IsVisible( string[] names )
		{
			return !IsActive
				|| names == null
				|| names.Length == 0
				|| _VisibleNames.Overlaps( names );
		}

		public PageNameFilter UnionWith( PageNameFilter other, IEnumerable<string> allNames, IEnumerable<string> allOtherNames )
		{
			if ( other == null )
			{
				return this;
			}

			// An inactive side contributes all its names. If this filter is active with {A} and
			// the other is inactive with allOtherNames {B, C}, the result is an active filter with
			// {A, B, C}. When neither side is active, the result is null rather than a filter.
			if ( IsActive || other.IsActive )
			{
				var union = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
				union.UnionWith( IsActive ? _VisibleNames : new HashSet<string>( allNames, StringComparer.OrdinalIgnoreCase ) );
				union.UnionWith( other.IsActive ? other._VisibleNames : new HashSet<string>( allOtherNames, StringComparer.OrdinalIgnoreCase ) );

				return new PageNameFilter( union );
			}

			return null;
		}

		public override bool Equals( object obj )
		{
			var filter = obj as PageNameFilter;

			if ( filter == null || filter.IsActive != IsActive || filter._VisibleNames.Count != _VisibleNames.Count )
			{
				return false;
			}

			if ( !_VisibleNames.SetEquals( filter._VisibleNames ) )
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// The hash uses only the flag and the set size, so filters that Equals treats as equal
			// always hash alike.
			return ( IsActive ? 1 : 0 ) ^ _VisibleNames.Count;
		}

		public void Serialize( IWritableNode node )
		{
			node.PushNode( "VisibleNames" );

			// Names are sorted with a logical comparer, so the same set always serializes in the
			// same order.
			foreach ( var visibleName in VisibleNames.OrderBy( v => v, StringLogicalComparer.Default ) )
			{
				node.WriteStringElement( "Name", visibleName );
			}

			node.PopNode();

			node.WriteBooleanElement( "IsActive", IsActive );
		}

		public bool Deserialize( IReadableNode node )
		{
			switch ( node.Name )
			{
				case "VisibleNames":
					_VisibleNames.UnionWith( node.ReadStringElementList() );

					return true;

				case "IsActive":
					IsActive = node.ReadBooleanElement();

					return true;
			}

			return false;
		}

		public void BeginDeserialization( Version version )
		{
			_VisibleNames.Clear();
		}

		public void EndDeserialization( Version version )
		{
		}
	}
}
