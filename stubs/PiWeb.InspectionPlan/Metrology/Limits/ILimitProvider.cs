// Stand-in for the outside metrology library: gives the tolerance and the other limits of a characteristic.
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	public interface ILimitProvider
	{
		Tolerance GetTolerance();

		Tolerance GetLimit( ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode );

		Tolerance GetLimit( WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration );

		/// <summary>Whether the lower limit is a natural boundary (no value can lie below it), not a tolerance.</summary>
		bool IsLowerBoundaryNatural();

		bool IsUpperBoundaryNatural();
	}

	/// <summary>Gives the usage of a limit by a value (0 in the middle or at the nominal value, 1 at the limit).</summary>
	public interface ILimitUsageProvider
	{
		double? GetLimitUsage( double? value, Tolerance limit );

		double? GetLimitUsage( double? value, WellKnownToleranceLimits limit );
	}
}
