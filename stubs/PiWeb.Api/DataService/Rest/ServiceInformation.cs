// Stand-in for the data-service client library: what the service tells about itself.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class ServiceInformation
	{
		public string Version { get; set; }

		public string WsdlVersion { get; set; }

		public string Edition { get; set; }

		public bool SecurityEnabled { get; set; }

		public string[] FeatureList { get; set; } = new string[ 0 ];
	}

	/// <summary>The editions that <see cref="ServiceInformation.Edition"/> names.</summary>
	public static class Edition
	{
		public const string Enterprise = "Enterprise";
	}
}
