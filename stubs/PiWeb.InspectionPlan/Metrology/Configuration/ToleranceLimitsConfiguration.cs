// Stand-in for the outside metrology library: the setup of the tolerance, warning, control and scrap limits of the characteristics.
using System.Collections.Generic;
using System.Linq;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	public class ToleranceLimitsConfiguration
	{
		/// <summary>A new configuration with the default setup: tolerance in attributes 2110/2111, warning limits in 8014/8015 (else at 75 % of the tolerance), control limits in 8012/8013, scrap limits in 2114/2115.</summary>
		public static ToleranceLimitsConfiguration Default => new ToleranceLimitsConfiguration();

		public ToleranceLimitsConfiguration()
		{ }

		public ToleranceLimitsConfiguration( ToleranceLimits warningLimits, ToleranceLimits controlLimits, ToleranceLimits toleranceLimits, ToleranceLimits scrapLimits )
		{
			WarningLimits = warningLimits;
			ControlLimits = controlLimits;
			ToleranceLimits = toleranceLimits;
			ScrapLimits = scrapLimits;
		}

		public ToleranceLimits ToleranceLimits { get; set; } = new ToleranceLimits( WellKnownToleranceLimits.Tolerance, 2110, 2111, 0 );

		public ToleranceLimits WarningLimits { get; set; } = new ToleranceLimits( WellKnownToleranceLimits.Warning, 8014, 8015, 1, true, 0.75 );

		public ToleranceLimits ControlLimits { get; set; } = new ToleranceLimits( WellKnownToleranceLimits.Control, 8012, 8013, 2 );

		public ToleranceLimits ScrapLimits { get; set; } = new ToleranceLimits( WellKnownToleranceLimits.Scrap, 2114, 2115, 3 );

		public ToleranceUsageMode ToleranceUsageMode { get; set; }

		/// <summary>The limit beyond which a value is shown yellow.</summary>
		public WellKnownToleranceLimits YellowRangeLimit { get; set; } = WellKnownToleranceLimits.Warning;

		/// <summary>The limit beyond which a value is shown red; the active limit.</summary>
		public WellKnownToleranceLimits RedRangeLimit { get; set; } = WellKnownToleranceLimits.Tolerance;

		/// <summary>All limits, in their order.</summary>
		public IEnumerable<ToleranceLimits> Limits => new[] { ToleranceLimits, WarningLimits, ControlLimits, ScrapLimits }.OrderBy( l => l.Order );

		/// <summary>The setup of the limits that <paramref name="limit"/> names; the tolerance for all names of the tolerance itself.</summary>
		public ToleranceLimits this[ WellKnownToleranceLimits limit ]
		{
			get
			{
				switch( limit )
				{
					case WellKnownToleranceLimits.Warning:
					case WellKnownToleranceLimits.WarningLimit:
					case WellKnownToleranceLimits.WarningLimits:
						return WarningLimits;
					case WellKnownToleranceLimits.Control:
					case WellKnownToleranceLimits.ControlLimit:
					case WellKnownToleranceLimits.LowerControl:
					case WellKnownToleranceLimits.UpperControl:
					case WellKnownToleranceLimits.Interval:
						return ControlLimits;
					case WellKnownToleranceLimits.Scrap:
					case WellKnownToleranceLimits.ScrapLimit:
						return ScrapLimits;
					case WellKnownToleranceLimits.Active:
						return RedRangeLimit == WellKnownToleranceLimits.Active ? ToleranceLimits : this[ RedRangeLimit ];
					default:
						return ToleranceLimits;
				}
			}
		}
	}
}
