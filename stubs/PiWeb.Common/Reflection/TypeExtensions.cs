// Stand-in for the outside common library: the name of a member of a type, checked against the type
// (for SearchCriteriaDescription).
using System;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.Common.Reflection
{
	public static class TypeExtensions
	{
		/// <summary>
		/// <paramref name="memberName"/>, or "Type.memberName" with <paramref name="withTypeName"/>; throws where the type has no
		/// public or non-public instance or static member of that name.
		/// </summary>
		public static string GetMemberName( this Type type, string memberName, bool withTypeName )
		{
			if( type == null )
				throw new ArgumentNullException( nameof( type ) );
			if( type.GetMember( memberName ?? string.Empty, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy ).Length == 0 )
				throw new ArgumentException( $"'{type.Name}' has no member '{memberName}'.", nameof( memberName ) );
			return withTypeName ? type.Name + "." + memberName : memberName;
		}
	}
}
