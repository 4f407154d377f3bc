/*
 * Turns property changes of elements on a report's base pages into ElementInvalidated events. Each
 * change of the report's page collection moves the handlers from the previously tracked pages to
 * the current base pages. For a fixed set of property names, the handler raises ElementInvalidated
 * and then forwards a "Data" change to the element's page.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>Implementation of <see cref="IElementInvalidationService"/> based on <see cref="Report"/>s.</summary>
	public class ReportBasedElementInvalidationService : IElementInvalidationService
	{
		/// <inheritdoc />
		public event EventHandler<ElementInvalidationEventArgs> ElementInvalidated;

		private readonly Report _Report;
		/// <summary>
		/// Starts empty so the first RestartEventListening has nothing to unsubscribe.
		/// </summary>
		private Page[] _Pages = new Page[0];

		/// <summary>
		/// Creates an instance of the <see cref="ReportBasedElementInvalidationService"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="report"/> == <see langword="null"/></exception>
		public ReportBasedElementInvalidationService( Report report )
		{
			_Report = report ?? throw new ArgumentNullException( nameof( report ) );
			_Report.Pages.Changed += Pages_Changed;
			RestartEventListening();
		}

		private void Pages_Changed( object sender, EventArgs e )
		{
			RestartEventListening();
		}

		private void RestartEventListening()
		{
			foreach ( var page in _Pages )
				page.ChildElementChanged -= PageOnChildElementChanged;
			// Kept so the next restart detaches exactly these pages.
			_Pages = _Report.GetBasePages().ToArray();
			foreach ( var page in _Pages )
				page.ChildElementChanged += PageOnChildElementChanged;
		}

		private void PageOnChildElementChanged( object sender, PropertyChangedEventArgs e )
		{
			var element = sender as Zenlelio.WELVIREL.NGPS.Element.Element;
			if ( element == null )
				return;

			var page = element.Page;
			// Elements without a page, or on generated pages, raise no invalidation.
			if ( page == null || page is GeneratedPage )
				return;

			switch ( e.PropertyName )
			{
				case "Reset":
				case "DataBinding":
				case "DataGroupingType":
				case "PlotDataFilters":
				case "ElementRemoved":
				case "ElementAdded":
				case "UndoRedo":
					// Detached while forwarding, so a ChildElementChanged that the page raises for
					// the "Data" notification is not handled here again.
					page.ChildElementChanged -= PageOnChildElementChanged;

					var fullInvalidation = e.PropertyName == "DataBinding";
					ElementInvalidated?.Invoke( this, new ElementInvalidationEventArgs( element, fullInvalidation ) );
					page.OnChildChanged( element, new PropertyChangedEventArgs( "Data" ) );

					page.ChildElementChanged += PageOnChildElementChanged;
					break;
			}
		}
	}
}
