/*
 * An exception that keeps the configuration version and the system version; its localized message
 * includes only the configuration version.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	public class AuditConfigTooNewException : Exception
	{
		public AuditConfigTooNewException(Version configVersion, Version systemVersion) : base(ResourceHelper.Format<AuditConfigTooNewException>("VersionError_Text", configVersion))
		{
			ConfigVersion = configVersion;
			SystemVersion = systemVersion;
		}

		public Version ConfigVersion { get; private set; }
		public Version SystemVersion { get; private set; }
	}
}
