// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.LicensingClient.Core.ILicense: a licence that answers
// whether a licensing option is granted.
namespace Zenlelio.WELVIREL.PiWeb.LicensingClient.Core
{
	public interface ILicense
	{
		string Licensee { get; }

		string LicenseSource { get; }

		bool QueryLicenseOption(string option);
	}
}
