// Stand-in for the outside common library: where a file path points to, on this machine or on a network share
// (for DatabaseConnectionExtensions).
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Interop
{
	public enum PathType
	{
		LocalFile,
		RemoteFile
	}

	public static class FileSystemHelper
	{
		/// <summary>A UNC path (\\server\share\...) or a path on a mapped network drive is remote; any other path is local.</summary>
		public static PathType GetPathType( string path )
		{
			if( string.IsNullOrEmpty( path ) )
				throw new ArgumentNullException( nameof( path ) );

			if( path.StartsWith( @"\\", StringComparison.Ordinal ) || path.StartsWith( "//", StringComparison.Ordinal ) )
				return PathType.RemoteFile;

			var root = Path.GetPathRoot( Path.GetFullPath( path ) );
			if( !string.IsNullOrEmpty( root ) && root.Length >= 2 && root[ 1 ] == ':' )
			{
				try
				{
					if( new DriveInfo( root.Substring( 0, 1 ) ).DriveType == DriveType.Network )
						return PathType.RemoteFile;
				}
				catch( ArgumentException )
				{
				}
			}

			return PathType.LocalFile;
		}
	}
}
