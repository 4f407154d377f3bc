// Stand-in for the connection library's security service: users, groups and ACLs of a database, kept in memory per database URL.
// A database starts with the built-in user "Administrator" in the group "ROLE_ADMINISTRATOR", the group "ROLE_ANONYMOUS",
// the ACL of the root part and the ACL of the configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap;

namespace QdbSecurityService
{
	internal sealed class MemorySecurityService : ISecurityService
	{
		private static readonly Dictionary<string, MemorySecurityService> Services = new Dictionary<string, MemorySecurityService>( StringComparer.OrdinalIgnoreCase );

		private readonly List<User> _Users = new List<User>();
		private readonly List<Authority> _Authorities = new List<Authority>();
		private readonly Dictionary<string, string> _PasswordHashes = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
		private readonly List<Acl> _Acls = new List<Acl>();
		private readonly ConfigurationAcl _ConfigurationAcl = new ConfigurationAcl { Uuid = AclUuids.UuidForConfigurationAcl, Aces = new Ace[ 0 ] };

		private MemorySecurityService()
		{
			var administrators = new Authority { Name = "ROLE_ADMINISTRATOR" };
			_Authorities.Add( administrators );
			_Authorities.Add( new Authority { Name = "ROLE_ANONYMOUS" } );
			_Users.Add( new User { Name = "Administrator", GrantedAuthorities = new[] { administrators } } );
			_Acls.Add( new Acl { Uuid = AclUuids.UuidForRootPartAcl, Part = new PartInfo { Uuid = Guid.Empty, Path = new PathInformation() }, Owner = administrators.Sid, Aces = new Ace[ 0 ] } );
		}

		internal static MemorySecurityService For( Uri database )
		{
			lock( Services )
			{
				var key = database.AbsoluteUri;
				if( !Services.TryGetValue( key, out var service ) )
					Services.Add( key, service = new MemorySecurityService() );
				return service;
			}
		}

		public SecurityServiceInformation ServiceInformation() => new SecurityServiceInformation( AuthenticationType.Basic.ToString() );

		public User[] GetUsers( GetUsers request )
		{
			lock( this )
				return _Users.ToArray();
		}

		public Authority[] GetAuthorities( GetAuthorities request )
		{
			lock( this )
				return _Authorities.ToArray();
		}

		public Acl[] GetAcls( GetAcls request )
		{
			lock( this )
				return _Acls.ToArray();
		}

		public CatalogueAcl[] GetCatalogueAcls( GetCatalogueAcls request ) => new CatalogueAcl[ 0 ];

		public ConfigurationAcl GetConfigurationAcl( GetConfigurationAcl request ) => _ConfigurationAcl;

		public void UpdateUsers( UpdateUsers request )
		{
			lock( this )
				Apply( _Users, request?.Changes?.Insert, request?.Changes?.Update, request?.Changes?.Delete );
		}

		public void UpdateAuthorities( UpdateAuthorities request )
		{
			lock( this )
				Apply( _Authorities, request?.Changes?.Insert, request?.Changes?.Update, request?.Changes?.Delete );
		}

		private static void Apply<T>( List<T> list, T[] insert, T[] update, string[] delete ) where T : AbstractSecurityEntity
		{
			foreach( var entity in insert ?? new T[ 0 ] )
			{
				if( list.Any( e => Same( e, entity ) ) )
					throw new InvalidOperationException( $"'{entity.Name}' exists already." );
				list.Add( entity );
			}
			foreach( var entity in update ?? new T[ 0 ] )
			{
				var index = list.FindIndex( e => Same( e, entity ) );
				if( index < 0 )
					throw new InvalidOperationException( $"'{entity.Name}' does not exist." );
				list[ index ] = entity;
			}
			foreach( var name in delete ?? new string[ 0 ] )
				list.RemoveAll( e => string.Equals( e.Name, name, StringComparison.OrdinalIgnoreCase ) );
		}

		private static bool Same( AbstractSecurityEntity a, AbstractSecurityEntity b ) => string.Equals( a.Name, b.Name, StringComparison.OrdinalIgnoreCase );

		public void ChangeUserPassword( ChangeUserPassword request )
		{
			var change = request?.Change ?? throw new ArgumentNullException( nameof( request ) );
			lock( this )
			{
				if( !_Users.Any( u => string.Equals( u.Name, change.Name, StringComparison.OrdinalIgnoreCase ) ) )
					throw new InvalidOperationException( $"The user '{change.Name}' does not exist." );
				if( change.CurrentPassword != null && _PasswordHashes.TryGetValue( change.Name, out var current ) && !string.Equals( current, change.CurrentPassword, StringComparison.OrdinalIgnoreCase ) )
					throw new UnauthorizedAccessException( "The current password is wrong." );
				_PasswordHashes[ change.Name ] = change.NewPassword;
			}
		}

		public void ChangeUserName( ChangeUserName request )
		{
			var change = request?.Change ?? throw new ArgumentNullException( nameof( request ) );
			lock( this )
			{
				var user = _Users.FirstOrDefault( u => string.Equals( u.Name, change.OldName, StringComparison.OrdinalIgnoreCase ) ) ?? throw new InvalidOperationException( $"The user '{change.OldName}' does not exist." );
				user.Name = change.NewName;
				if( _PasswordHashes.TryGetValue( change.OldName, out var hash ) )
				{
					_PasswordHashes.Remove( change.OldName );
					_PasswordHashes[ change.NewName ] = hash;
				}
			}
		}

		public void ChangeAuthorityName( ChangeAuthorityName request )
		{
			var change = request?.Change ?? throw new ArgumentNullException( nameof( request ) );
			lock( this )
			{
				var authority = _Authorities.FirstOrDefault( a => string.Equals( a.Name, change.OldName, StringComparison.OrdinalIgnoreCase ) ) ?? throw new InvalidOperationException( $"The group '{change.OldName}' does not exist." );
				foreach( var granted in _Users.SelectMany( u => u.GrantedAuthorities ?? new Authority[ 0 ] ).Where( a => string.Equals( a.Name, change.OldName, StringComparison.OrdinalIgnoreCase ) ) )
					granted.Name = change.NewName;
				authority.Name = change.NewName;
			}
		}

		/// <summary>Replaces owner and entries of the ACLs with the same uuids; unknown uuids are ignored.</summary>
		public void UpdateAcls( UpdateAclChanges request )
		{
			lock( this )
			{
				foreach( var change in request?.changes ?? new MutableAcl[ 0 ] )
				{
					AbstractAcl acl = change.Uuid == _ConfigurationAcl.Uuid ? _ConfigurationAcl : _Acls.FirstOrDefault( a => a.Uuid == change.Uuid );
					if( acl == null )
						continue;
					acl.Owner = change.Owner;
					acl.Aces = change.Aces;
				}
			}
		}
	}
}
