// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography.HashBuilder: MD5 hashes as Guids.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography
{
	public static class HashBuilder
	{
		/// <summary>
		/// Returns the MD5 hash of the rest of <paramref name="stream"/>, as a Guid.
		/// </summary>
		public static Guid ComputeHash(Stream stream)
		{
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(stream));
		}

		public static Guid ComputeHash(byte[] data)
		{
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(data));
		}
	}
}
