using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Security;
using System.Text;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// SecurityManagementModel
	/// </summary>
	public class SecurityManagementModel : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityManagementModel" /> class.
		/// </summary>
		/// <param name="inspectionPlan">The inspection plan (database connection).</param>
		/// <param name="loginRequestHandler">The login request handler.</param>
		/// <param name="securityObjects">The security objects.</param>
		/// <exception cref="System.ArgumentNullException">loginRequestHandler</exception>
		/// <exception cref="System.ArgumentNullException">inspectionPlan</exception>
		public SecurityManagementModel( AbstractInspectionPlanModel inspectionPlan, ILoginRequestHandler loginRequestHandler, SecurityObjects securityObjects )
		{
			// Must be assigned before InspectionPlan, whose setter passes it to the factory that
			// creates Service.
			_LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException( nameof( loginRequestHandler ) );
			InspectionPlan = inspectionPlan ?? throw new ArgumentNullException( nameof( inspectionPlan ) );
			// May be null; Users and Groups then return null and the admin checks fall back to the
			// authentication mode alone.
			SecurityObjects = securityObjects;
		}

		/// <summary>Gets the database service.</summary>
		/// <value>The service.</value>
		public QdbInterfaces.IQualityDatabase Service { get; private set; }

		/// <summary>Gets the database connection.</summary>
		/// <value>The connection.</value>
		public DatabaseConnection Connection => InspectionPlan.Connection;

		/// <summary>Gets or sets the inspection plan.</summary>
		/// <value>The inspection plan.</value>
		public AbstractInspectionPlanModel InspectionPlan
		{
			get { return _InspectionPlan; }

			// The value must not be null, since the factory is read from it. Each assignment
			// disposes the current Service and creates one for the new plan's connection.
			set
			{
				_InspectionPlan = value;
				Service?.Dispose();
				Service = _InspectionPlan.QualityDatabaseFactory.CreateQualityDatabase( Connection, _LoginRequestHandler, DatabaseConnectionTimeouts.DefaultTimeout );
			}
		}

		/// <summary>The security objects</summary>
		/// <value>The security objects.</value>
		[Browsable( false )]
		public SecurityObjects SecurityObjects { get; set; }

		/// <summary>Gets the loaded users.</summary>
		/// <value>The users.</value>
		public System.Collections.Generic.IEnumerable<QdbSecurityService.User> Users => SecurityObjects?.Users;

		/// <summary>Gets the loaded groups.</summary>
		/// <value>The groups.</value>
		public System.Collections.Generic.IEnumerable<QdbSecurityService.Authority> Groups => SecurityObjects?.Groups;

		/// <summary>
		///   <para>Gets a value indicating whether the current user is admin.</para>
		/// </summary>
		/// <para>The user should possesses admin privileges.</para>
		/// <value><c>true</c> if the current user is an admin; otherwise, <c>false</c>.</value>
		/// <remarks><see langword="true" /> if the current user is an admin, <see langword="false" /> otherwise.</remarks>
		[Browsable( false )]
		public bool IsCurrentUserAdmin => SecurityHelper.HasAdminPrivileges( Connection, SecurityObjects, null );

		/// <summary>Inspects whether the user has admin privileges for the specified <paramref name="acl" />.</summary>
		/// <param name="acl">The acl.</param>
		/// <returns><see langword="true" /> if the current user is an admin; otherwise, <see langword="false" />.</returns>
		public bool HasAdminPrivileges( QdbSecurityService.AbstractAcl acl )
		{
			return SecurityHelper.HasAdminPrivileges( Connection, SecurityObjects, acl );
		}

		/// <summary>Occurs when an error should be reported.</summary>
		public event Action<string> Error;

		/// <summary>Raises an error.</summary>
		/// <param name="error">The error text.</param>
		public void RaiseError( string error )
		{
			Error?.Invoke( error );
		}

		/// <summary>
		/// Updates the granted authorities collection of given <paramref name="users" />. The given
		/// <paramref name="groups" /> will be added to the existing list of granted authorities.
		/// </summary>
		/// <param name="users">The users to change.</param>
		/// <param name="groups">The groups to add.</param>
		/// <returns><see langword="true" /> if the update was performed successfully.</returns>
		public bool AddUsersToGroups( QdbSecurityService.User[] users, QdbSecurityService.Authority[] groups )
		{
			// The passed user objects are changed in place and keep the new groups even if
			// UpdateUsers fails. Duplicates collapse: {A,B} plus {B,C} gives {A,B,C}, in set order
			// rather than the original order.
			foreach ( var user in users )
			{
				var newGroups = new System.Collections.Generic.HashSet<QdbSecurityService.Authority>( user.GrantedAuthorities ?? new QdbSecurityService.Authority[ 0 ] );
				newGroups.UnionWith( groups );
				user.GrantedAuthorities = newGroups.ToArray();
			}
			return UpdateUsers( users );
		}

		/// <summary>Changes the user password.</summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="currentPassword">The current user password.</param>
		/// <param name="newPassword">The new user password.</param>
		/// <param name="userIsCurrent">if set to <see langword="true" /> [user is current].</param>
		public void ChangeUserPassword( string userName, string currentPassword, string newPassword, bool userIsCurrent )
		{
#pragma warning disable 618
			// Only MessageSecurityException is handled here; any other failure propagates to the
			// caller and is not reported through Error.
			try
			{
				Service.SecurityService.GetAuthorities( new QdbSecurityService.GetAuthorities() );
				// Both passwords are sent as SHA1 hex digests, never as plain text.
				Service.SecurityService.ChangeUserPassword( new QdbSecurityService.ChangeUserPassword
															{
																Change = new QdbSecurityService.UserPasswordChange
																		 {
																			 Name = userName,
																			 NewPassword = StringHashTools.ComputeSHA1BinHex( newPassword ),
																			 CurrentPassword = StringHashTools.ComputeSHA1BinHex( currentPassword )
																		 }
															} );
				// For the current user, the cache holds the new plain password and the
				// authentication container is rebuilt, so later requests use the new password.
				if ( userIsCurrent )
				{
					CredentialCache.Default.AddCredential( new Uri( Connection.DatabaseUrl ), new UsernamePasswordCredential( userName, newPassword ?? string.Empty ) );
					Service.AuthenticationContainer = DatabaseConnectionHelper.GetAuthenticationContainer( Connection );
				}

				// This request already uses the refreshed credentials; a MessageSecurityException
				// here or above goes to the catch.
				Service.SecurityService.GetAuthorities( new QdbSecurityService.GetAuthorities() );
			}
			catch ( MessageSecurityException )
			{
				// Re-adds the cached credential for the URL and retries once; this call is outside
				// the try, so a second failure propagates.
				var usernamePasswordCredential = CredentialCache.Default.GetUsernamePassword( new Uri( Connection.DatabaseUrl ) );
				CredentialCache.Default.AddCredential( new Uri( Connection.DatabaseUrl ), usernamePasswordCredential );
				Service.SecurityService.GetAuthorities( new QdbSecurityService.GetAuthorities() );
			}
#pragma warning restore 618
		}

		/// <summary>Changes the user password.</summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		/// <returns>Success.</returns>
		public bool ChangePassword( string userName, string password )
		{
			try
			{
#pragma warning disable 618
				// No current password is sent, unlike ChangeUserPassword. Failures are logged,
				// raised through Error and return false.
				Service.SecurityService.ChangeUserPassword( new QdbSecurityService.ChangeUserPassword
															{
																Change = new QdbSecurityService.UserPasswordChange
																		 {
																			 Name = userName,
																			 NewPassword = StringHashTools.ComputeSHA1BinHex( password )
																		 }
															} );
#pragma warning restore 618
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "ChangeUserPasswordErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
			return true;
		}

		/// <summary>Creates a new user.</summary>
		/// <param name="user">The user to create.</param>
		/// <returns>Success.</returns>
		public bool CreateUser( QdbSecurityService.User user )
		{
			try
			{
				// Insert creates the user; UpdateUsers sends the same request with Update instead.
				Service.SecurityService.UpdateUsers( new QdbSecurityService.UpdateUsers
													 {
														 Changes = new QdbSecurityService.UpdateUserChanges
																   {
																	   Insert = new[] { user }
																   }
													 } );
				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "CreateUserErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>Creates a new group.</summary>
		/// <param name="group">The group to create.</param>
		/// <returns>Success.</returns>
		public bool CreateGroup( QdbSecurityService.Authority group )
		{
			try
			{
				Service.SecurityService.UpdateAuthorities( new QdbSecurityService.UpdateAuthorities
														   {
															   Changes = new QdbSecurityService.UpdateAuthoritiesChanges
																		 {
																			 Insert = new[] { group }
																		 }
														   } );
				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "CreateGroupErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>
		/// Adds or updates the given user to/in the QDB.
		/// </summary>
		/// <param name="user">The user to add/update.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool UpdateUser( QdbSecurityService.User user )
		{
			return UpdateUsers( new[] { user } );
		}

		/// <summary>
		/// Adds or updates the given users to/in the QDB.
		/// </summary>
		/// <param name="users">The users to add/update.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool UpdateUsers( QdbSecurityService.User[] users )
		{
			// Without a connection this returns false without logging or raising Error.
			if ( Connection == null )
				return false;

			try
			{
				Service.SecurityService.UpdateUsers( new QdbSecurityService.UpdateUsers
													 {
														 Changes = new QdbSecurityService.UpdateUserChanges
																   {
																	   Update = users,
																   },
													 } );
				return true;
			}
			catch ( Exception exception )
			{
				var message = ResourceHelper.Format<SecurityResources>( "UpdateUserError", exception.GetBaseException().Message );
				Log.Error( message, exception );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>
		/// Adds or updates the given authority to/in the QDB.
		/// </summary>
		/// <param name="authority">The authority to add/update.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool UpdateAuthority( QdbSecurityService.Authority authority )
		{
			return UpdateAuthorities( new[] { authority } );
		}

		/// <summary>
		/// Adds or updates the given authorities to/in the QDB.
		/// </summary>
		/// <param name="authorities">The authorities to add/update.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool UpdateAuthorities( QdbSecurityService.Authority[] authorities )
		{
			if ( Connection == null )
				return false;

			try
			{
				Service.SecurityService.UpdateAuthorities( new QdbSecurityService.UpdateAuthorities
														   {
															   Changes = new QdbSecurityService.UpdateAuthoritiesChanges
																		 {
																			 Update = authorities,
																		 },
														   } );
				return true;
			}
			catch ( Exception exception )
			{
				var message = ResourceHelper.Format<SecurityResources>( "UpdateUserError", exception.GetBaseException().Message );
				Log.Error( message, exception );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>
		/// Removes the <paramref name="groups" /> from the GrantedAuthorities of all <paramref name="users" />.
		/// </summary>
		/// <param name="users">The users to change.</param>
		/// <param name="groups">The groups to remove.</param>
		/// <returns><see langword="true" /> if the update was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool RemoveUsersFromGroups( QdbSecurityService.User[] users, QdbSecurityService.Authority[] groups )
		{
			// The passed user objects are changed in place, even if UpdateUsers fails. {A,B,C}
			// minus {B} gives {A,C}; groups the user lacks are ignored.
			foreach ( var user in users )
			{
				var newGroups = new System.Collections.Generic.HashSet<QdbSecurityService.Authority>( user.GrantedAuthorities ?? new QdbSecurityService.Authority[ 0 ] );
				newGroups.ExceptWith( groups );
				user.GrantedAuthorities = newGroups.ToArray();
			}
			return UpdateUsers( users );
		}

		/// <summary>Determines whether the specified is built in a entity.</summary>
		/// <param name="entity">The entity to test.</param>
		/// <returns><c>true</c> if the specified is built in; otherwise, <c>false</c>.</returns>
		public bool IsBuiltInEntity( QdbSecurityService.AbstractSecurityEntity entity )
		{
			if ( entity == null )
				return false;

			// Any entity that is not a User is checked against the built-in group names. Names are
			// compared case-sensitively.
			return entity is QdbSecurityService.User ? _BuiltInUsers.Contains( entity.Name ) : _BuiltInGroups.Contains( entity.Name );
		}

		/// <summary>
		/// Determines whether the specified user is a built-in admin.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>
		/// <c>true</c> if the specified user is built-in admin; otherwise, <c>false</c>.
		/// </returns>
		public bool IsBuiltInAdmin( QdbSecurityService.AbstractSecurityEntity entity )
		{
			if ( entity == null )
				return false;

			// Only the administrator user and group count; ROLE_ANONYMOUS is built in but not an
			// admin.
			return entity is QdbSecurityService.User ? entity.Name == "Administrator" : entity.Name == "ROLE_ADMINISTRATOR";
		}

		/// <summary>Generates the tooltip for user groups.</summary>
		/// <param name="user">The user.</param>
		/// <returns>A string as tooltip.</returns>
		public string GenerateTooltip( QdbSecurityService.User user )
		{
			// A user without groups yields an empty string.
			var builder = new StringBuilder();

			if ( user.GrantedAuthorities != null && user.GrantedAuthorities.Any() )
			{
				builder.AppendLine( ResourceHelper.Get( typeof( SecurityResources ), "GroupsFromUser" ) );
				// At most five group names are listed; the rest appear as a count. With 8 groups,
				// five names are followed by "FurtherEntities" with 3.
				for ( var i = 0; i < 5 && i < user.GrantedAuthorities.Length; i++ )
					builder.AppendLine( "• " + user.GrantedAuthorities[ i ].Name );
				if ( user.GrantedAuthorities.Length > 5 )
					builder.AppendLine( ResourceHelper.Format( typeof( SecurityResources ), "FurtherEntities", user.GrantedAuthorities.Length - 5 ) );
			}
			return builder.ToString();
		}

		/// <summary>Renames the specified user.</summary>
		/// <param name="user">The <paramref name="user" />.</param>
		/// <param name="newName">The new name.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool RenameUser( QdbSecurityService.User user, string newName )
		{
			try
			{
				// The user is identified by its current Name; the passed object's Name is not
				// changed here.
				Service.SecurityService.ChangeUserName( new QdbSecurityService.ChangeUserName
														{
															Change = new QdbSecurityService.UserNameChange
																	 {
																		 NewName = newName,
																		 OldName = user.Name,
																	 },
														} );
				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "ChangeUserNameErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>Renames the specified group.</summary>
		/// <param name="group">The <paramref name="group" />.</param>
		/// <param name="newName">The new name.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool RenameAuthority( QdbSecurityService.Authority group, string newName )
		{
			try
			{
				Service.SecurityService.ChangeAuthorityName( new QdbSecurityService.ChangeAuthorityName
															 {
																 Change = new QdbSecurityService.AuthorityNameChange
																		  {
																			  NewName = newName,
																			  OldName = group.Name,
																		  },
															 } );
				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "ChangeGroupNameErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>Deletes the given users.</summary>
		/// <param name="users">Users to delete.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool DeleteUsers( QdbSecurityService.User[] users )
		{
			try
			{
				// Users are deleted by name only.
				Service.SecurityService.UpdateUsers( new QdbSecurityService.UpdateUsers
													 {
														 Changes = new QdbSecurityService.UpdateUserChanges
																   {
																	   Delete = users.Select( u => u.Name ).ToArray(),
																   },
													 } );
				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "DeleteUserErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>Deletes the given authorities.</summary>
		/// <param name="authorities">Authorities to delete.</param>
		/// <returns><see langword="true" /> if the action was performed successfully, <see langword="false" /> otherwise.</returns>
		public bool DeleteGroups( QdbSecurityService.Authority[] authorities )
		{
			try
			{
				// Groups are deleted by name only.
				Service.SecurityService.UpdateAuthorities( new QdbSecurityService.UpdateAuthorities
														   {
															   Changes = new QdbSecurityService.UpdateAuthoritiesChanges
																		 {
																			 Delete = authorities.Select( g => g.Name ).ToArray(),
																		 },
														   } );

				return true;
			}
			catch ( Exception ex )
			{
				var message = ResourceHelper.Format<SecurityResources>( "DeleteGroupErrorText", ex.GetBaseException().Message );
				Log.Error( message, ex );
				RaiseError( message );
				return false;
			}
		}

		/// <summary>
		/// Generates the message to be shown for deleting users and groups.
		/// </summary>
		/// <param name="users">The users.</param>
		/// <param name="authorities">The authorities.</param>
		/// <returns>
		/// The message which has to be shown for deleting users and groups.
		/// </returns>
		public string GenerateDeleteMessage( QdbSecurityService.User[] users, QdbSecurityService.Authority[] authorities )
		{
			var includesBuiltIns = false;

			// Null entries are ignored for the built-in check but still counted in the lengths
			// below.
			foreach ( var e in users )
			{
				if ( e == null )
					continue;

				if ( IsBuiltInEntity( e ) )
					includesBuiltIns = true;
			}

			foreach ( var e in authorities )
			{
				if ( e == null )
					continue;

				if ( IsBuiltInEntity( e ) )
					includesBuiltIns = true;
			}

			var text = string.Empty;

			// Both arrays empty gives an empty string; a single entity is named, several are
			// counted.
			if ( users.Length == 0 )
			{
				if ( authorities.Length == 1 )
					text = ResourceHelper.Format<SecurityResources>( "DeleteQuestionTextGroup", authorities[ 0 ].Name );
				else if ( authorities.Length > 1 )
					text = ResourceHelper.Format<SecurityResources>( "DeleteQuestionTextGroups", authorities.Length );
			}
			else if ( authorities.Length == 0 )
			{
				if ( users.Length == 1 )
					text = ResourceHelper.Format<SecurityResources>( "DeleteQuestionTextUser", users[ 0 ].Name );
				else if ( users.Length > 1 )
					text = ResourceHelper.Format<SecurityResources>( "DeleteQuestionTextUsers", users.Length );
			}
			else
			{
				text = ResourceHelper.Format<SecurityResources>( "DeleteQuestionTextMixed", users.Length, authorities.Length );
			}

			// The built-in notice is prepended when any selected user or group is built in.
			if ( includesBuiltIns )
				text = ResourceHelper.Get<SecurityResources>( "SkippedBuiltIns" ) + "\n\n" + text;

			return text;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Only Service is disposed; the inspection plan and security objects are not owned by
			// this model.
			Service?.Dispose();
		}

		private static readonly ILog Log = LogManager.GetLogger( nameof( SecurityManagementModel ) );
		private readonly ILoginRequestHandler _LoginRequestHandler;
		/// <summary>
		/// Matched by exact name in IsBuiltInEntity; the admin entries must match the names used in
		/// IsBuiltInAdmin.
		/// </summary>
		private readonly System.Collections.Generic.List<string> _BuiltInUsers = new System.Collections.Generic.List<string> { "Administrator" };
		private readonly System.Collections.Generic.List<string> _BuiltInGroups = new System.Collections.Generic.List<string> { "ROLE_ADMINISTRATOR", "ROLE_ANONYMOUS" };
		private AbstractInspectionPlanModel _InspectionPlan;
	}
}
