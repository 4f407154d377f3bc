/*
 * Lays a page's header, content and footer over the full paper size whenever layout runs, and runs
 * layout again when the report margins change.
 */
using System;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Layout;

namespace Zenlelio.WELVIREL.NGPS
{
	public class PageLayout : Layout.Layout
	{
		internal PageLayout( Page page, ILayoutContainer layoutContainer )
		{
			this.Container = layoutContainer;

			this.Page = page;

			if ( page.Report != null )
			{
				// This is subscribed only when the page already has a report at construction; a
				// page attached to a report later gets no margin-triggered layout from this
				// instance.
				page.Report.Margins.Changed += this.Margins_Changed;
			}
		}

		protected override ILayoutContainer Container { get; }

		private Page Page { get; }

		private UnitSize PaperSize => this.Page.PaperSize;

		private void Margins_Changed( object sender, EventArgs e )
		{
			InvalidateLayout();
		}

		protected override void OnPerformLayout()
		{
			if ( this.Page?.Report == null )
			{
				return;
			}

			if ( this.Page.Header.ParentContainer != null )
			{
				this.Page.Header.ParentContainer.Transform.Size = PaperSize;
			}

			this.Page.Header.Transform.Size = new UnitSize( PaperSize.Width, this.Page.Header.Transform.Size.Height );

			this.Page.Footer.Transform.Size = new UnitSize( PaperSize.Width, this.Page.Footer.Transform.Size.Height );

			// Header and footer keep their own heights and the content takes the rest. On paper
			// 297 high with a header of 20 and a footer of 15, the content is 262 high and starts
			// at y 20, and the footer starts at y 282.
			this.Page.Content.Transform.Size = new UnitSize( PaperSize.Width,
															 PaperSize.Height - this.Page.Header.Transform.Size.Height - this.Page.Footer.Transform.Size.Height );


			this.Page.Header.Transform.Location = new UnitPoint( UnitValue.Zero, UnitValue.Zero );

			this.Page.Footer.Transform.Location = new UnitPoint( UnitValue.Zero, PaperSize.Height - this.Page.Footer.Transform.Size.Height );

			this.Page.Content.Transform.Location = new UnitPoint( UnitValue.Zero, this.Page.Header.Transform.Size.Height + this.Page.Header.Transform.Location.Y );
		}
	}
}
