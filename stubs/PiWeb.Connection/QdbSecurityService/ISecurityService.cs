// Stand-in for the connection library's security service: users, groups and access rights of a database.
namespace QdbSecurityService
{
	public enum AuthenticationType
	{
		None,
		Basic,
		Windows,
		Certificate
	}

	public sealed class SecurityServiceInformation
	{
		public SecurityServiceInformation( string authenticationType )
		{
			AuthenticationType = authenticationType;
		}

		/// <summary>The name of an <see cref="QdbSecurityService.AuthenticationType"/>.</summary>
		public string AuthenticationType { get; }
	}

	public interface ISecurityService
	{
		SecurityServiceInformation ServiceInformation();

		User[] GetUsers( GetUsers request );

		Authority[] GetAuthorities( GetAuthorities request );

		Acl[] GetAcls( GetAcls request );

		CatalogueAcl[] GetCatalogueAcls( GetCatalogueAcls request );

		ConfigurationAcl GetConfigurationAcl( GetConfigurationAcl request );

		void UpdateUsers( UpdateUsers request );

		void UpdateAuthorities( UpdateAuthorities request );

		void ChangeUserPassword( ChangeUserPassword request );

		void ChangeUserName( ChangeUserName request );

		void ChangeAuthorityName( ChangeAuthorityName request );

		void UpdateAcls( UpdateAclChanges request );
	}
}
