// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor.IDocumentElementGenerator:
// gives elements (e.g. labels) that the editor shows in place of parts of the text.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public interface IDocumentElementGenerator
	{
		/// <summary>Reads the text before the elements are asked for.</summary>
		void Initialize(string document);

		/// <summary>The next element at or after the offset and the part of the text it replaces, or null.</summary>
		object NextElementAfterOffset(int offset, out int start, out int length);
	}
}
