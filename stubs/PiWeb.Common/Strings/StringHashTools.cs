// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.StringHashTools: hashes of texts.
using System.Security.Cryptography;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class StringHashTools
	{
		/// <summary>
		/// Returns the SHA-1 hash of the UTF-8 bytes of <paramref name="text"/> as upper case hex digits.
		/// </summary>
		public static string ComputeSHA1BinHex(string text)
		{
			using (var sha1 = SHA1.Create())
			{
				var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
				var result = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
					result.Append(b.ToString("X2"));

				return result.ToString();
			}
		}
	}
}
