/*
 * Event data that bundles the page, the WPF DrawingContext and the ReportRenderOptions of one
 * render, all set once in the constructor.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common;

namespace Zenlelio.WELVIREL.NGPS
{
	public class RenderedEventArgs : EventArgs
	{
		public RenderedEventArgs( Page page, DrawingContext dc, ReportRenderOptions renderOptions )
		{
			this.DrawingContext = dc;
			this.Page = page;
			this.RenderOptions = renderOptions;
		}

		public Page Page { get; }

		public ReportRenderOptions RenderOptions { get; }

		public DrawingContext DrawingContext { get; }

	}
}
