// Stand-in for the data-service client library: the archive files that database backups are written to (zip archives).
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Tools
{
	public static class QdbArchive
	{
		public const string ArchiveFileExtension = ".zip";
	}
}
