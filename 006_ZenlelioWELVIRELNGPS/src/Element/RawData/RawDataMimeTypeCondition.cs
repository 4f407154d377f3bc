using System;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	/// <summary>
	/// Raw data condition on the mime type of a file; the name is ignored.
	/// </summary>
	public class RawDataMimeTypeCondition : IRawDataCondition
	{
		public RawDataMimeTypeCondition()
		{
		}

		/// <summary>
		/// A null or empty mime type leaves the condition empty, so it matches every file.
		/// </summary>
		public RawDataMimeTypeCondition(string mimeType)
		{
			if (string.IsNullOrEmpty(mimeType) == false)
			{
				MimeType = mimeType.Trim();
			}
		}

		public string MimeType { get; }

		public bool IsEmpty
		{
			get { return MimeType == null; }
		}

		/// <summary>
		/// Mime types compare without case ("Text/Plain" is "text/plain"); parameters after a ';'
		/// of the file's type (e.g. "text/plain; charset=utf-8") are not part of the comparison.
		/// </summary>
		public bool Matches(string name, string mimetype)
		{
			if (MimeType == null)
			{
				return true;
			}
			if (string.IsNullOrEmpty(mimetype))
			{
				return false;
			}

			var separator = mimetype.IndexOf(';');
			var bareType = separator < 0 ? mimetype.Trim() : mimetype.Substring(0, separator).Trim();

			return string.Equals(bareType, MimeType, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			var other = obj as IRawDataCondition;

			return other != null && Equals(other);
		}

		public override int GetHashCode()
		{
			return 29 ^ StringComparer.OrdinalIgnoreCase.GetHashCode(MimeType ?? "");
		}

		public bool Equals(IRawDataCondition other)
		{
			var mimeOther = other as RawDataMimeTypeCondition;

			return mimeOther != null && string.Equals(mimeOther.MimeType, MimeType, StringComparison.OrdinalIgnoreCase);
		}
	}
}
