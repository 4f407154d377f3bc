using System;
using System.Drawing;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	/// <summary>
	/// An image creator for creating element and page thumbnails to be used for PiWeb export templates
	/// This is slightly different from the normal element thumbnail since scaling within the thumbnail might deviate giving false a false preview
	/// This creates the complete templates as element so we can handle it as one unit when rendering it to a thumbnail
	/// </summary>
	public sealed class WorkTemplateContentThumbnail
	{
		#region Fields

		private readonly ReportContext _ReportContext;
		private readonly IInstanceResolver _InstanceResolver;

		#endregion

		#region Constructor

		public WorkTemplateContentThumbnail(ReportContext reportContext, IInstanceResolver instanceResolver)
		{
			_ReportContext = reportContext ?? throw new ArgumentNullException(nameof(reportContext));
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a delegate operating on a work template entry to create a thumbnail
		/// </summary>
		public ThumbnailCreator<WorkTemplate> Creator => CreateThumbnail;

		private MemoryEfficientImage CreateThumbnail(WorkTemplate template)
		{
			return RenderWorkTemplateThumbnail(template, new Size(256, 256), ImageFitType.FitAndCrop, Color.White);
		}

		private MemoryEfficientImage RenderWorkTemplateThumbnail(WorkTemplate template, Size thumbnailSize, ImageFitType fit, Color backColor)
		{
			if (template.TemplateType == WorkTemplateType.Page)
			{
				var report = new Report(_ReportContext);
				Page page = (Page)template.GetInstance(_InstanceResolver);
				report.Pages.Add(page);
				// Paper size is the content size plus header and footer height, so the whole page
				// fits the thumbnail without scaling inside it.
				report.PaperSize = new UnitSize((System.Windows.Vector)page.Content.Transform.Size.AsMm + new System.Windows.Vector(0, page.Header.Height.AsMm + page.Footer.Height.AsMm), PageUnit.Mm);
				return ThumbnailHelper.RenderPageThumbnail(page, thumbnailSize, fit, backColor: backColor);
			}
			if (template.TemplateType == WorkTemplateType.Element)
			{
				Element.Element[] elements = (Element.Element[])template.GetInstance(_InstanceResolver);
				return ThumbnailHelper.RenderPageThumbnail(CreatePage(elements), thumbnailSize, fit, backColor: backColor);
			}
			// Any template type other than Page or Element yields no thumbnail.
			return null;
		}

		private Page CreatePage(Element.Element[] elements)
		{
			var elementIds = new System.Collections.Generic.HashSet<ElementID>();

			// Elements already found as descendants of an earlier element are skipped, so nested
			// duplicates are processed once.
			foreach (var element in elements)
			{
				if (!elementIds.Contains(element.ID))
				{
					elementIds.UnionWith(ElementFinder.FindAll(element, true, true, false).Select(e => e.ID));

					// for instanceData we need to fix the instance ids
					var prop = System.ComponentModel.TypeDescriptor.GetProperties(element)["Data"];
					if (prop != null && prop.IsReadOnly == false)
					{
						var value = prop.GetValue(element);
						if (value != null)
						{
							// Writing the Data value back onto itself goes through the property
							// setter, which the existing comment relies on to fix instance ids.
							prop.SetValue(element, value);
						}
					}
				}
			}

			// Page size depends on occupied space
			var geometry = new System.Windows.Media.GeometryGroup();
			// The union of all element bounds in parent coordinates decides the paper size, so the
			// page has no empty border.
			foreach (Element.Element element in elements)
			{
				geometry.Children.Add(new System.Windows.Media.RectangleGeometry(element.GetBounds(BoundsReference.Parent)));
			}

			var bounds = geometry.Bounds;
			var page = _InstanceResolver.Resolve<Page>();
			// Header and footer are zeroed so the paper size equals the occupied area exactly.
			page.Header.Height = UnitValue.Zero;
			page.Footer.Height = UnitValue.Zero;
			var report = new Report(_ReportContext);
			report.PaperSize = new UnitSize(bounds.Width, bounds.Height, PageUnit.Mm);
			report.Pages.Add(page);
			foreach (var element in elements)
			{
				page.Content.Children.Add(element);
				// Shifting every element by the bounds origin moves the occupied area to the page
				// corner; for bounds starting at (20, 35) an element at (25, 40) ends at (5, 5).
				element.Transform.Location -= new UnitPoint(bounds.Left, bounds.Top, PageUnit.Mm);
			}

			return page;
		}

		#endregion
	}
}
