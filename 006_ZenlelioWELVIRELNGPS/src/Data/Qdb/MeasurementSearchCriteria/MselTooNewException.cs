/*
 * Exception for a version conflict. The localized message is formatted with only the msel version,
 * while both versions stay available as properties.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public class MselTooNewException : Exception
	{
		public MselTooNewException(Version mselVersion, Version systemVersion)
			: base(ResourceHelper.Format<MselTooNewException>("VersionError_Text", mselVersion))
		{
			MselVersion = mselVersion;
			SystemVersion = systemVersion;
		}

		public Version MselVersion { get; private set; }
		public Version SystemVersion { get; private set; }
	}
}
