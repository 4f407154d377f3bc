/*
 * Accepts only work templates of type Page from the directory handed to the base
 * WorkTemplateScanner.
 */
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class PageTemplateScanner : WorkTemplateScanner
	{
		#region Constructor

		public PageTemplateScanner(string dir) : base(dir)
		{
		}

		#endregion

		protected override bool IsValidTemplate(WorkTemplate template)
		{
			return template.TemplateType == WorkTemplateType.Page;
		}
	}
}
