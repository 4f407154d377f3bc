/*
 * Checks two kinds of element data that need no WPF: how selection values sort, and how a view
 * matrix is read back from XML whose numbers use decimal commas.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Report.Tests.Core
{
	/// <summary>
	/// Element data that needs no WPF: the values the selection criteria are listed by, and the view
	/// matrix that a SELRITRA image stores.
	/// </summary>
	public class ElementDataTests
	{
		[Fact]
		public void SelectionValuesSortByAscendingSortKeyBeforeThoseWithout()
		{
			// Only "Z" and "A" get a sort key (2 and 1, the last constructor argument). The
			// expected order puts both keyed values first, by key, and then "Item 2" before "Item
			// 10", which a plain ordinal text comparison would reverse.
			var values = new[]
			{
				new ElementSelectionValue("Group", "x", "Item 10", null),
				new ElementSelectionValue("Group", "z", "Z", null, null, 2),
				new ElementSelectionValue("Group", "y", "Item 2", null),
				new ElementSelectionValue("Group", "a", "A", null, null, 1)
			};

			Array.Sort(values);

			Assert.Equal(new[] { "A", "Z", "Item 2", "Item 10" }, values.Select(v => v.Text));
		}

		[Fact]
		public void ViewMatrixWithDecimalCommasIsReadGermanAlsoWhereValuesAreWhole()
		{
			var matrix = new SELRITRAViewMatrix();
			// Only a11 and a14 carry a decimal comma. The whole values such as "1" must still come
			// out as 1 when the matrix is read with a comma as the decimal separator.
			var xml = "<Matrix a11=\"0,5\" a12=\"0\" a13=\"0\" a14=\"12,25\" a21=\"0\" a22=\"1\" a23=\"0\" a24=\"0\" " +
			          "a31=\"0\" a32=\"0\" a33=\"1\" a34=\"0\" a41=\"0\" a42=\"0\" a43=\"0\" a44=\"1\" />";
			using (var reader = XmlReader.Create(new StringReader(xml)))
			{
				// Moves the reader past the document start onto the Matrix element, so that
				// ReadXml starts on the element whose attributes it reads.
				reader.MoveToContent();
				matrix.ReadXml(reader);
			}

			Assert.Equal(0.5f, matrix.A11);
			Assert.Equal(12.25f, matrix.A14);
			Assert.Equal(1f, matrix.A44);
		}
	}
}
