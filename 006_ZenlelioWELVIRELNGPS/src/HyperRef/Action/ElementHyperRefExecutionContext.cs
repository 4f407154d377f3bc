using System;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action;

/// <summary>
///     Hyper ref execution context for the elements.
/// </summary>
public sealed class ElementHyperRefExecutionContext : IHyperRefExecutionContext
{
    #region Constructors and Destructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="ElementHyperRefExecutionContext" /> class.
    /// </summary>
    /// <param name="ownerElement">The element.</param>
    /// <exception cref="ArgumentNullException">
    ///     Is thrown when the given element is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    ///     Is thrown when the page of the element or the report of the page is null.
    /// </exception>
    public ElementHyperRefExecutionContext(Element.Element ownerElement)
    {
        // The null checks run in this order because each later lookup reads through the value
        // checked just before it: page from element, report from page.
        OwnerElement = ownerElement ?? throw new ArgumentNullException(nameof(ownerElement));

        Page = OwnerElement.Page ?? throw new ArgumentException("The page of the element is null", nameof(ownerElement));

        Report = Page.Report ?? throw new ArgumentException("The report of the element is null", nameof(ownerElement));

        // Messenger and highlighter are read once here from the report's handler, so the context
        // keeps these instances even if the handler later exposes others.
        Messenger = Report.HyperRefActionHandler.HyperRefExecutionMessenger;
        SelectionHighlighter = Report.HyperRefActionHandler.SelectionHighlighter;
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets the owner element.
    /// </summary>
    /// <returns>The owner element which is used to execute the hyper ref actions.</returns>
    public Element.Element OwnerElement { get; }

    /// <summary>
    ///     Gets the page.
    /// </summary>
    /// <returns>The page which the element belongs to owns.</returns>
    public Page Page { get; }

    /// <summary>
    ///     Gets the report.
    /// </summary>
    /// <returns>The report which the page of the element belongs to.</returns>
    public Report Report { get; }

    /// <summary>
    /// Actions use this to send their messages, for example the fetch request from the fetch data
    /// action.
    /// </summary>
    public IMessenger Messenger { get; }
    public Globals.SelectionHighlighter SelectionHighlighter { get; }

    #endregion
}
