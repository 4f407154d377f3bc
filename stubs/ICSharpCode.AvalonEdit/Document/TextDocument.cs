// Stand-in for the outside class ICSharpCode.AvalonEdit.Document.TextDocument: the text of an editor, split into lines.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
	/// <summary>
	/// Keeps the text as one string; a null text, given to the constructor or the Text setter,
	/// gives an empty text in this stub, unlike AvalonEdit, which throws ArgumentNullException.
	/// </summary>
	public class TextDocument
	{
		private string _Text;

		public TextDocument(string text = null)
		{
			_Text = text ?? string.Empty;
		}

		public event EventHandler TextChanged;

		public string Text
		{
			get => _Text;
			set
			{
				_Text = value ?? string.Empty;
				TextChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public int TextLength => _Text.Length;

		public void Replace(ISegment segment, string text)
		{
			Replace(segment.Offset, segment.Length, text);
		}

		public void Replace(int offset, int length, string text)
		{
			if (offset < 0 || length < 0 || offset + length > _Text.Length)
				throw new ArgumentOutOfRangeException(nameof(offset));

			Text = _Text.Substring(0, offset) + (text ?? string.Empty) + _Text.Substring(offset + length);
		}

		/// <summary>The lines of the text; a line ends at "\r\n", "\n" or "\r".</summary>
		public IReadOnlyList<DocumentLine> Lines
		{
			get
			{
				var lines = new List<DocumentLine>();
				var start = 0;
				for (var i = 0; i < _Text.Length; i++)
				{
					var delimiter = _Text[i] == '\r' ? (i + 1 < _Text.Length && _Text[i + 1] == '\n' ? 2 : 1) : _Text[i] == '\n' ? 1 : 0;
					if (delimiter == 0)
						continue;

					lines.Add(new DocumentLine(lines.Count + 1, start, i - start, delimiter));
					i += delimiter - 1;
					start = i + 1;
				}

				lines.Add(new DocumentLine(lines.Count + 1, start, _Text.Length - start, 0));
				return lines;
			}
		}
	}
}
