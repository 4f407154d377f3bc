// Stand-in for the data-service client library: a set of parts and characteristics, looked up by uuid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class InspectionPlanCollection : IEnumerable<InspectionPlanBase>
	{
		private readonly List<InspectionPlanBase> _Items;
		private readonly Dictionary<Guid, InspectionPlanBase> _ByUuid = new Dictionary<Guid, InspectionPlanBase>();

		public InspectionPlanCollection( IEnumerable<InspectionPlanBase> items )
		{
			_Items = ( items ?? Enumerable.Empty<InspectionPlanBase>() ).Where( i => i != null ).ToList();
			foreach( var item in _Items )
				_ByUuid[ item.Uuid ] = item;
		}

		/// <summary>The item with the uuid, or null.</summary>
		public InspectionPlanBase this[ Guid uuid ] => _ByUuid.TryGetValue( uuid, out var item ) ? item : null;

		public IEnumerable<InspectionPlanPart> Parts => _Items.OfType<InspectionPlanPart>();

		public IEnumerable<InspectionPlanCharacteristic> Characteristics => _Items.OfType<InspectionPlanCharacteristic>();

		/// <summary>The different paths of the items.</summary>
		public IEnumerable<PathInformation> Paths => _Items.Select( i => i.Path ).Distinct();

		public IEnumerator<InspectionPlanBase> GetEnumerator() => _Items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
