// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.LicensingClient.Core.Licenses.NoOptionsLicenseBuilder: builds a
// licence that grants no option. Every licence query answers "not licensed".
namespace Zenlelio.WELVIREL.PiWeb.LicensingClient.Core.Licenses
{
	public class NoOptionsLicenseBuilder
	{
		public string Licensee { get; set; }

		public string LicenseSource { get; set; }

		public ILicense ToLicence()
		{
			return new NoOptionsLicense(Licensee, LicenseSource);
		}

		private sealed class NoOptionsLicense : ILicense
		{
			public NoOptionsLicense(string licensee, string licenseSource)
			{
				Licensee = licensee;
				LicenseSource = licenseSource;
			}

			public string Licensee { get; }

			public string LicenseSource { get; }

			public bool QueryLicenseOption(string option)
			{
				return false;
			}
		}
	}
}
