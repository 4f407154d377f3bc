// Stand-in for the outside metrology library: reads the tolerance and the other limits of a characteristic from its attributes.
using System;
using Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	public class LimitProvider : ILimitProvider
	{
		#region members

		private const ushort NominalKey = 2101;
		private const ushort LowerSpecificationLimitKey = 2110;
		private const ushort UpperSpecificationLimitKey = 2111;
		private const ushort LowerToleranceKey = 2112;
		private const ushort UpperToleranceKey = 2113;

		/// <summary>The kind of the lower and upper limit; 1 marks a natural boundary.</summary>
		private const ushort LowerBoundaryTypeKey = 2120;
		private const ushort UpperBoundaryTypeKey = 2121;

		private readonly IAttributeValueProvider _Attributes;

		#endregion

		#region constructors

		public LimitProvider( IAttributeValueProvider attributes )
		{
			_Attributes = attributes ?? throw new ArgumentNullException( nameof( attributes ) );
		}

		#endregion

		#region methods

		/// <summary>The specification limits, or the nominal value plus the tolerances where those are not given.</summary>
		public Tolerance GetTolerance()
		{
			var nominal = GetDouble( NominalKey );
			var lower = GetDouble( LowerSpecificationLimitKey ) ?? nominal + GetDouble( LowerToleranceKey );
			var upper = GetDouble( UpperSpecificationLimitKey ) ?? nominal + GetDouble( UpperToleranceKey );
			return new Tolerance( lower, upper );
		}

		public Tolerance GetLimit( ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode )
		{
			if( limit == null )
				return Tolerance.Unbounded;
			var tolerance = GetTolerance();
			if( limit.WellKnownLimitKey == WellKnownToleranceLimits.Tolerance )
				return tolerance;

			var stored = new Tolerance( GetDouble( limit.LowerLimitKey ), GetDouble( limit.UpperLimitKey ) );
			return LimitAlgorithms.GetLimit( limit.AutoLimit, toleranceUsageMode, limit.AutoLimitToleranceUsage, stored, tolerance, GetDouble( NominalKey ), IsLowerBoundaryNatural(), IsUpperBoundaryNatural() );
		}

		public Tolerance GetLimit( WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration )
		{
			limitsConfiguration = limitsConfiguration ?? ToleranceLimitsConfiguration.Default;
			return limit == WellKnownToleranceLimits.None ? Tolerance.Unbounded : GetLimit( limitsConfiguration[ limit ], limitsConfiguration.ToleranceUsageMode );
		}

		public bool IsLowerBoundaryNatural() => GetDouble( LowerBoundaryTypeKey ) == 1;

		public bool IsUpperBoundaryNatural() => GetDouble( UpperBoundaryTypeKey ) == 1;

		private double? GetDouble( ushort key ) => AttributeConverter.ToDouble( _Attributes.GetValue( key ) );

		#endregion
	}
}
