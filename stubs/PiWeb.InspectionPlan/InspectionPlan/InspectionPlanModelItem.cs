// Stand-in for the outside inspection plan library: an entity as an inspection plan model holds it, together with its parent.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class InspectionPlanModelItem : SimpleInspectionPlanEntity
	{
		public InspectionPlanModelItem( Guid uuid, uint version, DateTime timestamp, string comment, PathInformation path, InspectionPlanEntity type, IEnumerable<KeyValuePair<ushort, object>> attributes, IInspectionPlanEntity parent )
			: base( uuid, version, timestamp, comment, path, type, attributes, parent )
		{ }
	}
}
