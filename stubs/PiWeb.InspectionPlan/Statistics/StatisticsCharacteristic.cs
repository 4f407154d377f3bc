// Stand-in for the outside statistics library: what the statistics need to know of a characteristic, its name, nominal value, tolerance and decimals.
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	public class StatisticsCharacteristic
	{
		public StatisticsCharacteristic( string name, double? nominal, Tolerance tolerance, bool isLowerBoundaryNatural, bool isUpperBoundaryNatural, int? decimals )
		{
			Name = name;
			Nominal = nominal;
			Tolerance = tolerance ?? Tolerance.Unbounded;
			IsLowerBoundaryNatural = isLowerBoundaryNatural;
			IsUpperBoundaryNatural = isUpperBoundaryNatural;
			Decimals = decimals;
		}

		public string Name { get; }

		public double? Nominal { get; }

		/// <summary>The specification limits.</summary>
		public Tolerance Tolerance { get; }

		public bool IsLowerBoundaryNatural { get; }

		public bool IsUpperBoundaryNatural { get; }

		public int? Decimals { get; }

		/// <summary>The lower specification limit, unless it is a natural boundary.</summary>
		public double? LowerSpecificationLimit => IsLowerBoundaryNatural ? null : Tolerance.LowerTol;

		public double? UpperSpecificationLimit => IsUpperBoundaryNatural ? null : Tolerance.UpperTol;

		public override string ToString() => Name;
	}
}
