// Stand-in for the outside statistics library: builds the statistics' view of a characteristic from its attributes.
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.PiWeb.Statistics.Integration
{
	public class StatisticsCharacteristicBuilder
	{
		private const ushort NominalKey = 2101;
		private const ushort DecimalsKey = 2022;

		private readonly string _Name;
		private readonly IAttributeValueProvider _Attributes;
		private readonly ToleranceLimitsConfiguration _LimitsConfiguration;

		public StatisticsCharacteristicBuilder( string name, IAttributeValueProvider attributes, ToleranceLimitsConfiguration limitsConfiguration )
		{
			_Name = name;
			_Attributes = attributes;
			_LimitsConfiguration = limitsConfiguration ?? ToleranceLimitsConfiguration.Default;
		}

		public StatisticsCharacteristic ToStatisticsCharacteristic()
		{
			var limits = new LimitProvider( _Attributes );
			return new StatisticsCharacteristic( _Name,
				AttributeConverter.ToDouble( _Attributes.GetValue( NominalKey ) ),
				limits.GetLimit( _LimitsConfiguration.ToleranceLimits, _LimitsConfiguration.ToleranceUsageMode ),
				limits.IsLowerBoundaryNatural(),
				limits.IsUpperBoundaryNatural(),
				AttributeConverter.ToInteger( _Attributes.GetValue( DecimalsKey ) ) );
		}
	}
}
