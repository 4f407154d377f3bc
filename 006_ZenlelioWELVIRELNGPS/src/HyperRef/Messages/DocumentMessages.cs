namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.NGPS.Data;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	/// <summary>
    /// Message to display the runtime modifiers in a dialog.
    /// </summary>
    public class DisplayRuntimeModifierMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// The message only carries the element and its tooltip link data; whatever shows the
		/// runtime modifier dialog reads both from here.
		/// </summary>
		public DisplayRuntimeModifierMessage(Element.Element element, TooltipHyperLinkData data)
		{
			this.Element = element;
			this.Data = data;
		}
		#endregion

		#region Public Properties
		public Element.Element Element { get; }
		public TooltipHyperLinkData Data { get; }
		#endregion
	}

	/// <summary>
    /// Message to fetch data immediately, e.g. by pressing F5 or because of runtime modifiers
    /// </summary>
    public class FetchDataMessage : AsyncMessageBase
	{
		#region Constructors
		/// <summary>
		/// The notifier and token go to the base class, which the messenger extension's SendAsync
		/// awaits through Run after the synchronous Send.
		/// </summary>
		public FetchDataMessage(Notifier notifier, CancellationToken cancelToken) : base(notifier, cancelToken)
		{ }
		#endregion

		#region Public Properties
		/// <summary>
		/// When false, receivers are expected to refresh only the current page; set it after
		/// construction, before sending.
		/// </summary>
		public bool FetchDataForAllPages { get; set; }
		#endregion
	}

	/// <summary>
    /// Message to navigate to a page
    /// </summary>
    public class GoToPageMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// The index is nullable so a page can be given by index, by ID, or by both; receivers
		/// decide which takes precedence.
		/// </summary>
		public GoToPageMessage(int? pageIndex, PageID pageID, HyperRef.Action.ReportNavigationData navigationData)
		{
			this.PageID = pageID;
			this.PageIndex = pageIndex;
			this.NavigationData = navigationData;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Null means no index was given, so the PageID is the only page reference.
		/// </summary>
		public int? PageIndex { get; }
		public PageID PageID { get; }
		public HyperRef.Action.ReportNavigationData NavigationData { get; }
		#endregion
	}

	/// <summary>
    /// Extensions for the messenger.
    /// </summary>
    public static class MessengerExtensions
	{
		#region Public Methods
		/// <summary>
        /// Sends the message and runs it.
        /// </summary>
        public static async Task SendAsync<T>(this IMessenger messenger, T message) where T : AsyncMessageBase
		{
			//Dont use SendAsync this will break the order of the messages.
            messenger.Send(message);

			//Explicitly flagged as run asynchronously a lot of messages are IMessageAsync but
            //are designed to be run synchronously (The store session is where they break the ui thread.)
            await message.Run();
		}
		#endregion
	}

	/// <summary>
    /// Message to move focus to the first child from the focus directors current FocusedREportControl
    /// </summary>
    public class MoveFocusToFirstChildMessage : IMessage { }

	/// <summary>
    /// Message to update the notification area.
    /// </summary>
    public class NotificationMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// CanClose defaults to true and AutoHide to false, so a plain notification stays visible
		/// until the user closes it.
		/// </summary>
		public NotificationMessage(NotificationMessageType type, string message, bool canClose = true, bool autoHide = false)
		{
			this.Message = message;
			this.CanClose = canClose;
			this.AutoHide = autoHide;
			this.Type = type;
		}
		#endregion

		#region Public Properties
		public NotificationMessageType Type { get; }
		public string Message { get; }
		public bool AutoHide { get; }
		public bool CanClose { get; }
		#endregion
	}

	/// <summary>
    /// Message to navigate to a report page.
    /// </summary>
    public class ReportNavigationMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// Unlike GoToPageMessage, the page index is required here because the target report may
		/// not be loaded yet.
		/// </summary>
		public ReportNavigationMessage(string reportPath, int pageIndex, HyperRef.Action.ReportNavigationData navigationData, bool newMonitorInstance)
		{
			this.NavigationData = navigationData;
			this.ReportPath = reportPath;
			this.NewMonitorInstance = newMonitorInstance;
			this.PageIndex = pageIndex;
		}
		#endregion

		#region Public Properties
		/// <summary>
        /// Index of the page to navigate to.
        /// </summary>
        public int PageIndex { get; }

		/// <summary>
        /// Indicates whether the report should be opened in a new monitor instance.
        /// </summary>
        public bool NewMonitorInstance { get; }

		/// <summary>
        /// Path to the report.
        /// </summary>
        public string ReportPath { get; }

		/// <summary>
        /// Navigation data to navigate to specific data object in report view 
        /// </summary>
        public HyperRef.Action.ReportNavigationData NavigationData { get; }
		#endregion
	}

	/// <summary>
    /// Message to save the current report.
    /// </summary>
    public class SaveReportMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// The default of false saves to the current location without asking for a file name.
		/// </summary>
		public SaveReportMessage(bool showFileSaveDialog = false)
		{
			this.ShowFileSaveDialog = showFileSaveDialog;
		}
		#endregion

		#region Public Properties
		public bool ShowFileSaveDialog { get; }
		#endregion
	}

	/// <summary>
    /// Message to perform a simple navigation.
    /// </summary>
    public class SimpleNavigationMessage : IMessage
	{
		#region Constructors
		/// <summary>
		/// Only the navigation type is carried; its meaning is resolved by the receiver.
		/// </summary>
		public SimpleNavigationMessage(HyperRef.Action.SimpleNavigationType navigationType)
		{
			this.NavigationType = navigationType;
		}
		#endregion

		#region Public Properties
		public HyperRef.Action.SimpleNavigationType NavigationType { get; }
		#endregion
	}

	/// <summary>
    /// Message to toggle the fullscreen viewer.
    /// </summary>
    public class ToggleFullscreenViewerMessage : IMessage { }
}
