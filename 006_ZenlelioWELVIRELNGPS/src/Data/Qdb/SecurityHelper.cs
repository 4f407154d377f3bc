/*
 * Decides whether the user of a database connection may administer security, optionally for a
 * given ACL.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class SecurityHelper
	{
		public static bool HasAdminPrivileges( DatabaseConnection connection, SecurityObjects securityObjects, QdbSecurityService.AbstractAcl originalAcl )
		{
			if ( connection == null )
				return false;

			// Impersonation and anonymous modes count as admin without looking up any user.
			if ( connection.ClientAuthenticationMode == ClientAuthenticationMode.ImpersonationUser || connection.ClientAuthenticationMode == ClientAuthenticationMode.ImpersonationGroup || connection.ClientAuthenticationMode == ClientAuthenticationMode.Anonymous )
				return true;

			// The cached ACL name for the database URL and authentication mode serves as the user
			// name to look up.
			var aclName = CredentialCache.Default.GetAclName( new Uri( connection.DatabaseUrl ), connection.ClientAuthenticationMode );
			return HasUserAdminPrivileges( aclName, securityObjects, originalAcl );
		}

		private static bool HasUserAdminPrivileges( string userName, SecurityObjects securityObjects, QdbSecurityService.AbstractAcl originalAcl )
		{
			if ( string.IsNullOrWhiteSpace( userName ) || securityObjects == null )
				return false;

			var user = securityObjects.GetUserForName( userName );
			if ( user == null )
				return false;

			// With an ACL, owning it, being administrator or holding ChangePermissions on it is
			// enough; without one, only the administrator check counts.
			if ( originalAcl != null )
				return securityObjects.IsOwner( originalAcl, user ) || securityObjects.IsAdministrator( user ) || securityObjects.IsEffectivePermissionGranted( originalAcl, user, QdbSecurityService.Permission.ChangePermissions );

			return securityObjects.IsAdministrator( user );
		}
	}
}
