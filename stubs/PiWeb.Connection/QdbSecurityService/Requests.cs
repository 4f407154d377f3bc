// Stand-in for the connection library's security service: the requests of the service.
namespace QdbSecurityService
{
	public class GetUsers
	{ }

	public class GetAuthorities
	{ }

	public class GetAcls
	{ }

	public class GetCatalogueAcls
	{ }

	public class GetConfigurationAcl
	{ }

	public class UpdateUserChanges
	{
		public User[] Insert { get; set; }

		public User[] Update { get; set; }

		/// <summary>The names of the users to delete.</summary>
		public string[] Delete { get; set; }
	}

	public class UpdateUsers
	{
		public UpdateUserChanges Changes { get; set; }
	}

	public class UpdateAuthoritiesChanges
	{
		public Authority[] Insert { get; set; }

		public Authority[] Update { get; set; }

		/// <summary>The names of the authorities to delete.</summary>
		public string[] Delete { get; set; }
	}

	public class UpdateAuthorities
	{
		public UpdateAuthoritiesChanges Changes { get; set; }
	}

	/// <summary>Passwords travel as SHA1 hex texts.</summary>
	public class UserPasswordChange
	{
		public string Name { get; set; }

		public string CurrentPassword { get; set; }

		public string NewPassword { get; set; }
	}

	public class ChangeUserPassword
	{
		public UserPasswordChange Change { get; set; }
	}

	public class UserNameChange
	{
		public string OldName { get; set; }

		public string NewName { get; set; }
	}

	public class ChangeUserName
	{
		public UserNameChange Change { get; set; }
	}

	public class AuthorityNameChange
	{
		public string OldName { get; set; }

		public string NewName { get; set; }
	}

	public class ChangeAuthorityName
	{
		public AuthorityNameChange Change { get; set; }
	}

	public class UpdateAclChanges
	{
		public MutableAcl[] changes { get; set; }
	}
}
