using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action;

/// <summary>
///     This HyperRefAction fetch a new data for the current page or the whole document.
/// </summary>
[I18NDescription("Name", typeof(FetchDataHyperRefAction))]
[HyperRefConfigurationEditor(
    typeof(FetchDataHyperRefActionViewModel),
    typeof(View.FetchDataHyperRefActionEditor))]
public class FetchDataHyperRefAction : HyperRefAction
{
    #region Constructors and Destructors

    /// <summary>
    /// A public parameterless constructor leaves FetchDataForAllPages false until Deserialize or
    /// the editor sets it, so a saved action without that element fetches only the current page.
    /// </summary>
    public FetchDataHyperRefAction()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets the description of this hyper ref action.
    /// </summary>
    /// <returns>
    ///     the description.
    /// </returns>
    public override string Description => ResourceHelper.Get<FetchDataHyperRefAction>("Name");

    /// <summary>
    ///     Gets or sets a value indicating whether to fetch data for all pages.
    /// </summary>
    public bool FetchDataForAllPages { get; set; }

    /// <summary>
    ///     Gets a value indicating whether this <see cref="FetchDataHyperRefAction" /> is long running.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is long running; otherwise, <c>false</c>.
    /// </value>
    public override bool IsLongRunning => true;

    #endregion

    #region Methods

    /// <summary>
    ///     Executes this HyerpRef action with the given context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="notifier">The notifier.</param>
    /// <param name="cancelToken">The cancel token.</param>
    /// <returns></returns>
    public override async Task ExecuteAsync(
        IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
    {
        // The notifier and cancel token travel with the message, so whoever handles it reports
        // progress and honours cancellation; this action does no fetching itself.
        var message = new FetchDataMessage(notifier, cancelToken)
        {
            FetchDataForAllPages = FetchDataForAllPages
        };
        // Completion of this task follows the awaited send, which is why IsLongRunning is true.
        await context.Messenger.SendAsync(message);
    }

    /// <summary>
    ///     Serializes to the specified node.
    /// </summary>
    public override void Serialize(IWritableNode node)
    {
        // Base data is written first; Deserialize mirrors this by letting the base claim its nodes
        // before checking this one.
        base.Serialize(node);

        node.WriteBooleanElement("FetchDataForAllPages", FetchDataForAllPages);
    }

    /// <summary>
    ///     Deserializes the specified node.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
        // Called once per child node; returning true marks the node as consumed, false leaves it
        // for other handling.
        if (base.Deserialize(node))
        {
            return true;
        }

        // The name must match the element written by Serialize exactly, or saved reports lose the
        // setting.
        if (node.Name == "FetchDataForAllPages")
        {
            FetchDataForAllPages = node.ReadBooleanElement();
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Returns a string that represents the current object.
    /// </summary>
    /// <param name="ownerElement"></param>
    /// <returns>
    ///     A string that represents the current object.
    /// </returns>
    public override string ToString(Element.Element ownerElement) => Description;

    #endregion
}
