/*
 * Accepts only work templates of type Element from the directory scanned by the base
 * WorkTemplateScanner.
 */
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class ElementTemplateScanner : WorkTemplateScanner
	{
		#region Constructor

		public ElementTemplateScanner(string dir) : base(dir)
		{
		}

		#endregion

		protected override bool IsValidTemplate(WorkTemplate template)
		{
			return template.TemplateType == WorkTemplateType.Element;
		}
	}
}
