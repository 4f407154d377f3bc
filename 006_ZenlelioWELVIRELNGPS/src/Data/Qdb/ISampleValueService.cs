/*
 * Gets the sample values of an attribute under a root part asynchronously. Extended search is off
 * by default.
 */
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface ISampleValueService {
		Task<SampleValue[]> GetSampleValuesAsync(AbstractAttributeDefinition definition, PathInformation rootPart, bool extendedSearch = false);
	}
}
