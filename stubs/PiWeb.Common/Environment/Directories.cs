// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Environment.Directories: the folders where settings are
// kept. Each path ends with a directory separator.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.Environment
{
	public static class Directories
	{
		private const string ApplicationFolder = "ReportEngine";

		/// <summary>
		/// The folder of the running program.
		/// </summary>
		public static string PiWebBaseDirectory => WithSeparator(System.AppDomain.CurrentDomain.BaseDirectory);

		/// <summary>
		/// The settings of the current user.
		/// </summary>
		public static string PiWebUserSettingsDir => Folder(System.Environment.SpecialFolder.ApplicationData);

		/// <summary>
		/// The settings shared by all users of the machine.
		/// </summary>
		public static string PiWebAllUserSettingsDir => Folder(System.Environment.SpecialFolder.CommonApplicationData);

		/// <summary>
		/// The settings shipped with the program.
		/// </summary>
		public static string PiWebGlobalSettingsDir => WithSeparator(Path.Combine(PiWebBaseDirectory, "Settings"));

		public static string PiWebGlobalSettingsIconsDir => WithSeparator(Path.Combine(PiWebGlobalSettingsDir, "Icons"));

		private static string Folder(System.Environment.SpecialFolder folder)
		{
			var root = System.Environment.GetFolderPath(folder);
			if (string.IsNullOrEmpty(root))
				root = Path.GetTempPath();

			return WithSeparator(Path.Combine(root, ApplicationFolder));
		}

		private static string WithSeparator(string path)
		{
			return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
		}
	}
}
