// Stand-in for the data-service client library: common parents and relative texts of inspection plan paths.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class PathInformationExtension
	{
		/// <summary>The longest path that all paths start with (a single path itself); null for no paths.</summary>
		public static PathInformation FindCommonParent( this IEnumerable<PathInformation> paths )
		{
			PathInformation common = null;
			foreach( var path in paths ?? Enumerable.Empty<PathInformation>() )
			{
				if( path == null )
					continue;
				if( common == null )
				{
					common = path;
					continue;
				}
				var count = 0;
				while( count < common.Count && count < path.Count && common[ count ] == path[ count ] )
					count++;
				common = common.StartPath( count );
			}
			return common;
		}

		/// <summary>The part that all paths lie in: their common parent, or the part above it if that is a characteristic.</summary>
		public static PathInformation FindCommonParentPart( this IEnumerable<PathInformation> paths ) => FindCommonParentPart( FindCommonParent( paths ) );

		/// <summary>The path itself for a part, else the part the characteristic belongs to.</summary>
		public static PathInformation FindCommonParentPart( this PathInformation path )
		{
			if( path == null )
				return null;
			return path.Type == InspectionPlanEntity.Part ? path : path.ParentPartPath;
		}

		/// <summary>The distinct parts the paths lie in: a part path itself, else the part above it.</summary>
		public static IEnumerable<PathInformation> FindParentParts( this IEnumerable<PathInformation> paths )
		{
			return ( paths ?? Enumerable.Empty<PathInformation>() ).Select( FindCommonParentPart ).Where( p => p != null ).Distinct();
		}

		/// <summary>The path below <paramref name="parent"/> as text ("a/b"), or the whole path if it does not lie below it.</summary>
		public static string AsRelativePathStringTo( this PathInformation path, PathInformation parent )
		{
			return parent != null && path.IsBelow( parent ) ? path.RelativeTo( parent ).ToStringWithoutRoot() : path.ToString();
		}

		public static string AsRelativePathStringWithEscapingTo( this PathInformation path, PathInformation parent )
		{
			return parent != null && path.IsBelow( parent ) ? path.RelativeTo( parent ).ToStringWithEscaping() : ToStringWithEscapingAndRoot( path );
		}

		public static string ToStringWithEscapingAndRoot( this PathInformation path ) => PathInformation.Delimiter + path.ToStringWithEscaping();

		/// <summary>The text that path patterns ("/part/*/char") are matched against.</summary>
		public static string PrepareForPathGlobbing( this PathInformation path ) => path.ToString();

		/// <summary>The paths without repeats and without those below another of the paths. (for pasting in the inspection plan editor)</summary>
		public static IEnumerable<PathInformation> RemoveChildPathsAndDoublePaths( this IEnumerable<PathInformation> paths )
		{
			var distinct = paths.Where( p => p != null ).Distinct().ToList();
			return distinct.Where( p => !distinct.Any( other => other != p && p.IsBelow( other ) ) ).ToList();
		}
	}
}
