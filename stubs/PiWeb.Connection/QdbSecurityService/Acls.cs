// Stand-in for the connection library's security service: access control lists of parts, catalogs and the configuration.
using System;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap;

namespace QdbSecurityService
{
	public enum Permission
	{
		StructureRead,
		StructureWrite,
		DataRead,
		DataWrite,
		ChangePermissions,
		AdministratePermissions
	}

	/// <summary>The uuids of the ACLs that every database has.</summary>
	public static class AclUuids
	{
		public static readonly Guid UuidForRootPartAcl = new Guid( "00000000-0000-0000-0000-000000000001" );
		public static readonly Guid UuidForConfigurationAcl = new Guid( "00000000-0000-0000-0000-000000000002" );
	}

	/// <summary>What an ACL grants and denies one user or group.</summary>
	public class Ace
	{
		public Sid Sid { get; set; }

		public Permission[] Granted { get; set; } = new Permission[ 0 ];

		public Permission[] Denied { get; set; } = new Permission[ 0 ];
	}

	/// <summary>A set of security ids, to test ACL entries against.</summary>
	public sealed class SidSet
	{
		private readonly Sid[] _Sids;

		private SidSet( Sid[] sids )
		{
			_Sids = sids;
		}

		public static SidSet SidSetForUser( AbstractSecurityEntity principal ) => new SidSet( principal == null ? new Sid[ 0 ] : new[] { principal.Sid } );

		public static SidSet SidSetForUserAndGrantedGroups( AbstractSecurityEntity principal )
		{
			if( principal == null )
				return new SidSet( new Sid[ 0 ] );
			var groups = ( principal as User )?.GrantedAuthorities ?? new Authority[ 0 ];
			return new SidSet( new[] { principal.Sid }.Concat( groups.Select( g => g.Sid ) ).ToArray() );
		}

		public bool Contains( Sid sid ) => _Sids.Contains( sid );
	}

	[XmlInclude( typeof( Acl ) )]
	[XmlInclude( typeof( CatalogueAcl ) )]
	[XmlInclude( typeof( ConfigurationAcl ) )]
	public abstract class AbstractAcl
	{
		public Guid Uuid { get; set; }

		/// <summary>The ACL that this one inherits from; empty for none.</summary>
		public Guid ParentUuid { get; set; }

		public Sid Owner { get; set; }

		public Ace[] Aces { get; set; }

		public bool IsPermissionGranted( SidSet sids, Permission permission ) => ( Aces ?? new Ace[ 0 ] ).Any( a => sids.Contains( a.Sid ) && ( a.Granted ?? new Permission[ 0 ] ).Contains( permission ) );

		public bool IsPermissionDenied( SidSet sids, Permission permission ) => ( Aces ?? new Ace[ 0 ] ).Any( a => sids.Contains( a.Sid ) && ( a.Denied ?? new Permission[ 0 ] ).Contains( permission ) );

		public MutableAcl ToMutableAcl() => new MutableAcl { Uuid = Uuid, Owner = Owner, Aces = Aces };
	}

	/// <summary>The part an ACL belongs to.</summary>
	public class PartInfo
	{
		public Guid Uuid { get; set; }

		public PathInformation Path { get; set; }
	}

	public class Acl : AbstractAcl
	{
		public PartInfo Part { get; set; }
	}

	public class CatalogueAcl : AbstractAcl
	{
		public Guid CatalogueUuid { get; set; }
	}

	public class ConfigurationAcl : AbstractAcl
	{ }

	/// <summary>The changeable content of an ACL, for updates.</summary>
	public class MutableAcl
	{
		public Guid Uuid { get; set; }

		public Sid Owner { get; set; }

		public Ace[] Aces { get; set; }
	}
}
