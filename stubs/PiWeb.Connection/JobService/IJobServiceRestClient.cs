// Stand-in for the connection library's job service client.
using System.Threading;
using System.Threading.Tasks;

namespace JobService
{
	public interface IJobServiceRestClient
	{
		/// <summary>The current user's jobs of the type.</summary>
		Task<JobInformation[]> GetMyJobs( string jobType, CancellationToken cancellationToken = default );
	}
}
