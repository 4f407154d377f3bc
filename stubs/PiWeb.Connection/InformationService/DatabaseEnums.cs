// Stand-in for the connection library's information service: the modes that a database reports about itself
// (for DatabaseInformationViewModel).
namespace InformationService
{
	public enum SecurityMode
	{
		Disabled,
		Enabled
	}

	public enum AuthenticationMode
	{
		None,
		Basic,
		Windows,
		Certificate
	}

	/// <summary>Whether the database keeps the former versions of its inspection plan.</summary>
	public enum VersioningType
	{
		Off,
		On
	}
}
