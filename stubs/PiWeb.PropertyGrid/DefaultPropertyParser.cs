// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.DefaultPropertyParser: the parser with no
// registered editors, shared by all callers.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public static class DefaultPropertyParser
	{
		private static readonly PropertyParser Parser = new PropertyParser();

		/// <summary>The editors of an object, or of the values of a connector.</summary>
		public static IEnumerable<EditorDescriptor> MakeEditorsFromProperties(object source)
		{
			return Parser.MakeEditorsFromProperties(source);
		}
	}
}
