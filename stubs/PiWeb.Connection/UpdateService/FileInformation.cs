// Stand-in for the connection library's update service: the file that holds an offered version.
namespace UpdateService
{
	public class FileInformation
	{
		public string Name { get; set; }

		public long Size { get; set; }

		/// <summary>The size in whole megabytes, rounded up (for the update dialogs).</summary>
		public int SizeInMB => (int)( ( Size + 1024 * 1024 - 1 ) / ( 1024 * 1024 ) );
	}
}
