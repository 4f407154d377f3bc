// Stand-in for the outside metrology library: the setup of one kind of limits, the attributes that hold them and whether they are calculated from the tolerance where the attributes are empty.
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	public class ToleranceLimits
	{
		public ToleranceLimits()
		{ }

		public ToleranceLimits( WellKnownToleranceLimits wellKnownLimitKey, ushort lowerLimitKey, ushort upperLimitKey, int order, bool autoLimit = false, double autoLimitToleranceUsage = 1.0 )
		{
			WellKnownLimitKey = wellKnownLimitKey;
			LowerLimitKey = lowerLimitKey;
			UpperLimitKey = upperLimitKey;
			Order = order;
			AutoLimit = autoLimit;
			AutoLimitToleranceUsage = autoLimitToleranceUsage;
		}

		public WellKnownToleranceLimits WellKnownLimitKey { get; set; }

		/// <summary>The attribute of the characteristic that holds the lower limit.</summary>
		public ushort LowerLimitKey { get; set; }

		public ushort UpperLimitKey { get; set; }

		/// <summary>The position among the limits, shown and checked in this order.</summary>
		public int Order { get; set; }

		/// <summary>Whether the limits are calculated from the tolerance where the attributes are empty.</summary>
		public bool AutoLimit { get; set; }

		/// <summary>The share of the tolerance (1 = all of it) at which calculated limits lie.</summary>
		public double AutoLimitToleranceUsage { get; set; } = 1.0;

		/// <summary>A name given by the user; null for the default name.</summary>
		public string CustomName { get; set; }

		public string Name => string.IsNullOrEmpty( CustomName ) ? WellKnownLimitKey.ToString() : CustomName;

		public override string ToString() => Name;
	}
}
