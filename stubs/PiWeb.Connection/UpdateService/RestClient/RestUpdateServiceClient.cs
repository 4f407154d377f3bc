// Stand-in for the connection library's update service client. There is no update server here: the newest
// version it knows is the one asked about, so no update is ever offered, and asking for an offered version's
// notes, file or download fails.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace UpdateService.RestClient
{
	public class RestUpdateServiceClient
	{
		/// <summary>The newest version available; here always <paramref name="currentVersion"/>.</summary>
		public Task<Version> CheckForUpdate(Version currentVersion, CancellationToken cancellationToken)
		{
			return Task.FromResult(currentVersion);
		}

		public Task<string> GetReleaseNotesForCurrentVersion(Version version, CancellationToken cancellationToken)
		{
			return Task.FromException<string>(NoServer(version));
		}

		public Task<FileInformation> GetFileInfoForCurrentVersion(Version version, CancellationToken cancellationToken)
		{
			return Task.FromException<FileInformation>(NoServer(version));
		}

		public Task<Stream> DownloadCurrentVersion(Version version, UserEnvironment environment, CancellationToken cancellationToken)
		{
			return Task.FromException<Stream>(NoServer(version));
		}

		private static Exception NoServer(Version version)
		{
			return new InvalidOperationException($"No update server is available for version {version}.");
		}
	}
}
