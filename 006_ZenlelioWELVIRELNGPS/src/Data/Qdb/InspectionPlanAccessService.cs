/*
 * Supplies sample values for an attribute from an in-memory inspection plan model instead of a
 * server query. Catalog attributes take their values from the model's catalogs; plain attributes
 * collect the distinct non-empty strings stored under that key on the search parts and all their
 * descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class InspectionPlanAccessService : ISampleValueService
	{
		protected readonly IAbstractInspectionPlanModel InspectionPlanModel;

		public InspectionPlanAccessService( IAbstractInspectionPlanModel inspectionPlanModel, Func<Guid[]>? getSearchParts )
		{
			InspectionPlanModel = inspectionPlanModel ?? throw new ArgumentNullException( nameof(inspectionPlanModel) );
			GetSearchParts = getSearchParts;
		}

		public Func<Guid[]>? GetSearchParts { get; }

		public Task<SampleValue[]> GetSampleValuesAsync( AbstractAttributeDefinition? definition, PathInformation rootPart, bool extendedSearch = false )
		{
			// Stays empty for a null definition or a definition of any other type.
			var values = new SampleValue[0];
			switch (definition)
			{
				case CatalogAttributeDefinition _:
					values = QdbDataProviderHelper.GetCatalogAttributeSampleValues( InspectionPlanModel.Configuration, InspectionPlanModel.Catalogs, definition );
					break;
				case AttributeDefinition _:
					var distinctValues = new HashSet<string>();
					// The search-part delegate must be set for plain attributes; parts not found
					// in the model are skipped.
					foreach (var partGuid in GetSearchParts!())
					{
						var part = InspectionPlanModel[partGuid];
						if (part == null) continue; // we should always find the part here, but who knows ...

						InspectionPlanModel.GetChildren( part.Path );
						// The set drops duplicates across parts, so two parts both storing "A"
						// yield a single SampleValue built from "A" for both arguments.
						distinctValues.UnionWith( InspectionPlanModel.EnumerateDescendants( part.Path ).Select( e => e.GetString( definition.Key ) ).Where( v => !string.IsNullOrEmpty( v ) )! );
						// The array is rebuilt from the accumulated set after each part, so it
						// ends up holding the values of every part seen.
						if (distinctValues.Count > 0)
							values = distinctValues.Select( v => new SampleValue( v, v ) ).ToArray();
					}

					break;
			}

			// The work is synchronous; the array is returned as an already completed task to fit
			// the async interface.
			return Task.FromResult( values );
		}
	}
}
