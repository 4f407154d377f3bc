// Stand-in for the data-service client library: the path of a part or characteristic in the inspection plan tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class PathInformation : IEnumerable<PathElement>, IEquatable<PathInformation>
	{
		#region members

		public const char Delimiter = '/';
		public const char Escape = '\\';

		private readonly PathElement[] _Elements;
		private int _HashCode;

		#endregion

		#region constructors

		public PathInformation( IEnumerable<PathElement> elements )
		{
			_Elements = elements?.ToArray() ?? new PathElement[ 0 ];
		}

		public PathInformation( params PathElement[] elements ) : this( (IEnumerable<PathElement>)elements )
		{ }

		#endregion

		#region properties

		public static PathInformation Root { get; } = new PathInformation();

		public int Count => _Elements.Length;

		public PathElement this[ int index ] => _Elements[ index ];

		public bool IsRoot => _Elements.Length == 0;

		/// <summary>The root counts as a part.</summary>
		public InspectionPlanEntity Type => IsRoot ? InspectionPlanEntity.Part : _Elements[ _Elements.Length - 1 ].Type;

		public string Name => IsRoot ? string.Empty : _Elements[ _Elements.Length - 1 ].Value;

		public PathElement TypedName => IsRoot ? null : _Elements[ _Elements.Length - 1 ];

		/// <summary>The path one level up; the root has none.</summary>
		public PathInformation ParentPath => IsRoot ? null : StartPath( _Elements.Length - 1 );

		/// <summary>The nearest part above this entity (the root, if no other part lies above).</summary>
		public PathInformation ParentPartPath
		{
			get
			{
				var path = ParentPath;
				while( path != null && !path.IsRoot && path.Type != InspectionPlanEntity.Part )
					path = path.ParentPath;
				return path;
			}
		}

		/// <summary>The topmost part of this path.</summary>
		public PathInformation RootPartPath => IsRoot || _Elements[ 0 ].Type != InspectionPlanEntity.Part ? Root : StartPath( 1 );

		#endregion

		#region methods

		public static PathInformation Combine( PathInformation path, PathElement element ) => new PathInformation( ( path ?? Root )._Elements.Concat( new[] { element } ) );

		public static PathInformation Combine( PathInformation path, PathInformation relative ) => new PathInformation( ( path ?? Root )._Elements.Concat( relative ?? Root ) );

		/// <summary>The first <paramref name="count"/> elements of the path.</summary>
		public PathInformation StartPath( int count ) => new PathInformation( _Elements.Take( Math.Max( 0, count ) ) );

		/// <summary>True if this path equals <paramref name="parent"/> or lies below it.</summary>
		public bool IsBelow( PathInformation parent )
		{
			if( parent is null || parent.Count > Count )
				return false;
			for( var i = 0; i < parent.Count; i++ )
			{
				if( _Elements[ i ] != parent._Elements[ i ] )
					return false;
			}
			return true;
		}

		public bool IsBelowAny( IEnumerable<PathInformation> parents ) => parents != null && parents.Any( IsBelow );

		/// <summary>The part of this path below <paramref name="parent"/>; the whole path if it does not lie below it.</summary>
		public PathInformation RelativeTo( PathInformation parent ) => IsBelow( parent ) ? new PathInformation( _Elements.Skip( parent.Count ) ) : this;

		/// <summary>The path <paramref name="levels"/> levels up (the path itself for 0, at most the root).</summary>
		public PathInformation Parent( int levels ) => StartPath( Count - Math.Max( 0, levels ) );

		/// <summary>The names joined by '/', without the leading root; '/' and '\' in names are escaped with '\'.</summary>
		public string ToStringWithEscaping() => ToStringWithoutRoot( true );

		public string ToStringWithoutRoot() => ToStringWithoutRoot( false );

		internal string ToStringWithoutRoot( bool escape )
		{
			var sb = new StringBuilder();
			foreach( var element in _Elements )
			{
				if( sb.Length > 0 )
					sb.Append( Delimiter );
				sb.Append( escape ? EscapeName( element.Value ) : element.Value );
			}
			return sb.ToString();
		}

		internal static string EscapeName( string name ) => name.Replace( Escape.ToString(), new string( Escape, 2 ) ).Replace( Delimiter.ToString(), Escape.ToString() + Delimiter );

		public override string ToString() => Delimiter + ToStringWithoutRoot( false );

		public IEnumerator<PathElement> GetEnumerator() => ( (IEnumerable<PathElement>)_Elements ).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Equals( PathInformation other )
		{
			if( other is null )
				return false;
			if( ReferenceEquals( this, other ) )
				return true;
			return other.Count == Count && other.GetHashCode() == GetHashCode() && _Elements.SequenceEqual( other._Elements );
		}

		public override bool Equals( object obj ) => Equals( obj as PathInformation );

		public override int GetHashCode()
		{
			if( _HashCode == 0 )
			{
				var hash = 17;
				foreach( var element in _Elements )
					hash = hash * 31 + element.GetHashCode();
				_HashCode = hash == 0 ? 1 : hash;
			}
			return _HashCode;
		}

		public static bool operator ==( PathInformation a, PathInformation b ) => a is null ? b is null : a.Equals( b );

		public static bool operator !=( PathInformation a, PathInformation b ) => !( a == b );

		public static PathInformation operator +( PathInformation a, PathInformation b ) => Combine( a, b );

		public static PathInformation operator +( PathInformation a, PathElement b ) => Combine( a, b );

		#endregion
	}
}
