// Stand-in for the outside inspection plan library: gives the attribute values of an inspection plan entity to the limit calculations.
using System;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class InspectionPlanEntityAttributeValueProvider : IAttributeValueProvider
	{
		private readonly IInspectionPlanEntity _Entity;

		public InspectionPlanEntityAttributeValueProvider( IInspectionPlanEntity entity )
		{
			_Entity = entity ?? throw new ArgumentNullException( nameof( entity ) );
		}

		public object GetValue( ushort key ) => _Entity.GetValue( key );
	}
}
