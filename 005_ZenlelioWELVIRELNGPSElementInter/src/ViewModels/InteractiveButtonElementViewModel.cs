using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
	/// <summary>
	/// Class InteractiveButtonElementViewModel is a view model for the element InteractiveButtonElement.
	/// </summary>
	public class InteractiveButtonElementViewModel : InteractiveElementViewModelBase<InteractiveButtonElement>
	{
		/// <summary>
		/// The log
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger("InteractiveButtonElementEditorViewModel");

		#region Fields

		private FontStyle _FontStyle;

		private bool _WordWrap;

		private ContentAlignment _TextAlignment;

		private bool _IsEnabled;

		private string _Text;

		#endregion

		public InteractiveButtonElementViewModel(InteractiveButtonElement element) : base(element)
		{
			// The command is created before the first refresh so the view can bind to it as soon
			// as the view model exists; the second argument is passed as shown to AsyncCommand.
			ExecuteCommand = new AsyncCommand(Execute, false);
			RefreshProperties();
		}

		public IAsyncCommand ExecuteCommand { get; }

		/// <summary>
		/// Gets the messenger.
		/// </summary>
		/// <value>The messenger which is used to process exceptions inside the element editor and to show dialogs.</value>
		public IMessenger Messenger => MessengerInstance;

		#region Properties

		/// <summary>
		/// Gets the font style.
		/// </summary>
		/// <value>The font style.</value>
		public FontStyle FontStyle
		{
			get => this._FontStyle;

			private set => this.Set(ref this._FontStyle, value);
		}

		/// <summary>
		/// Gets a value indicating whether [word wrap] is set.
		/// </summary>
		/// <value><c>true</c> if [word wrap]; otherwise, <c>false</c>.</value>
		public bool WordWrap
		{
			get => this._WordWrap;

			private set => this.Set(ref this._WordWrap, value);
		}

		/// <summary>
		/// Gets the text alignment.
		/// </summary>
		/// <value>The text alignment.</value>
		public ContentAlignment TextAlignment
		{
			get => this._TextAlignment;

			private set => this.Set(ref this._TextAlignment, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled
		{
			get => this._IsEnabled;

			private set => this.Set(ref this._IsEnabled, value);
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get => this._Text;

			private set => this.Set(ref this._Text, value);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns null when the context cannot be built, after logging the error; callers treat
		/// null as "nothing can run" instead of letting the exception escape.
		/// </summary>
		private IHyperRefExecutionContext CreateExecutionContext()
		{
			try
			{
				return new ElementHyperRefExecutionContext(Model);
			}
			catch (Exception exception)
			{
				Log.Error("Could not create HyperRefExecutionContext", exception);
			}
			return null;
		}

		private async Task Execute()
		{
			var context = CreateExecutionContext();

			// With no execution context, no action runs and no dialog is shown; the failure is
			// only in the log.
			if (context == null)
			{
				return;
			}

			await ExecuteHyperRefActionsAsync(context);
		}


		/// <summary>
		/// Runs the linked actions strictly in order and stops at the first one that fails or is
		/// cancelled, so later actions never run after an earlier failure.
		/// </summary>
		private async Task ExecuteHyperRefActionsAsync(IHyperRefExecutionContext context)
		{
			foreach (var href in Model.HyperRef)
			{
				if (href.IsLongRunning)
				{
					// Long-running actions are wrapped in a background task message, so progress
					// and cancellation are handled by whoever receives the message.
					var headline = ResourceHelper.Format<AsyncMessageBase>("ProgressCaption", href.Description);

					var hyperRefActionFailedOrAborted = false;

					var message = new BackgroundTaskMessage(async (notifier, cancelToken) =>
					{
						try
						{
							// Checked before and after the action so a cancel requested at either
							// point counts as an abort and stops the chain.
							cancelToken.ThrowIfCancellationRequested();

							var hyperRefActionSucceeded = await ExecuteHyperRefActionAsync(href, context, notifier, cancelToken);
							// The flag is set inside the lambda and read after SendAsync returns,
							// so the loop relies on SendAsync completing only after the task body
							// has finished.
							hyperRefActionFailedOrAborted = !hyperRefActionSucceeded;

							cancelToken.ThrowIfCancellationRequested();
						}
						catch (OperationCanceledException)
						{
							hyperRefActionFailedOrAborted = true;
						}
					}, headline);

					await context.Messenger.SendAsync(message);

					if (hyperRefActionFailedOrAborted)
					{
						break;
					}
				}
				else if(!await ExecuteHyperRefActionAsync(href, context, new Notifier(), new CancellationToken()))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Never throws for an action failure: the exception is logged, shown in an error dialog
		/// with the innermost message, and reported as false.
		/// </summary>
		private static async Task<bool> ExecuteHyperRefActionAsync(HyperRefAction href, IHyperRefExecutionContext context,
		                                                    Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				await href.ExecuteAsync(context, notifier, cancelToken);
				return true;
			}
			catch (Exception e)
			{
				Log.Error("Exception while executing HyperRefAction: " + href.GetType().Name, e);
				var title = ResourceHelper.Get<HyperRefAction>("HyperRefError_Caption");
				var text = ResourceHelper.Format<HyperRefAction>("HyperRefError_Text", href.Description, e.GetBaseException().Message);
				context.Messenger.ShowDialog(title, text, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxOptions.None, MessageBoxResult.None);
				return false;
			}
		}

		private void ElementOnChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only these property names trigger a refresh; a new displayed property must be
				// added here too or it will go stale.
				case nameof(InteractiveButtonElement.Font):
				case nameof(InteractiveButtonElement.WordWrap):
				case nameof(InteractiveButtonElement.TextAlignment):
				case nameof(InteractiveButtonElement.Text):
				case nameof(InteractiveButtonElement.Enabled):
				case nameof(InteractiveButtonElement.HyperRef):
					RefreshProperties();
					break;
			}
		}

		private void ElementOnValueUpdated(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		/// <summary>
		/// Refreshes the properties.
		/// </summary>
		private void RefreshProperties()
		{
			WordWrap = Model.WordWrap;
			TextAlignment = Model.TextAlignment;
			
			var context = CreateExecutionContext();
			// With no linked actions the button follows only Enabled; otherwise at least one
			// action must be executable in a freshly built context, and a null context disables
			// it.
			IsEnabled = Model.Enabled && (Model.HyperRef.Length == 0 || (context != null && Model.HyperRef.Any((href => href.CanExecute(context)))));
			var font = Model.Font;
			var value = Model.Value;
			
			// In design mode an invalid expression shows the raw text in red, and a missing value
			// shows the variable description in light gray.
			if (Model.DesignMode)
			{
				if (Model.HasInvalidExpression)
				{
					value = Model.Text;
					font = new FontStyle(System.Windows.Media.Colors.Red, font);
				}
				else if (Model.CalculatedValue == null)
				{
					font = new FontStyle(System.Windows.Media.Colors.LightGray, font);
					Globals.Globals.TryGetVariableDescription(Model, Model.Text, out value);
				}
			}
			
			FontStyle = font;
			Text = value;
		}

		#endregion

		#region Overrides 


		/// <summary>
		/// Given an object, navigates to the object. The object is provided within <see cref="BaseViewModel.Model" /> property.
		/// <para>
		/// In order to support navigating from and to this <see cref="BaseViewModel" /> the overloaded methods
		/// <see cref="NavigateTo" /> and <see cref="NavigateFrom" /> must be overridden.
		/// </para>
		/// </summary>
		/// <returns><c>true</c>, if navigation was successful, <c>false</c> otherwise.</returns>
		public override bool NavigateTo()
		{
			// Handlers are attached here and detached in NavigateFrom; calling NavigateTo twice
			// without NavigateFrom would attach them twice.
			Model.Changed += ElementOnChanged;
			Model.ValueUpdated += ElementOnValueUpdated;
			RefreshProperties();

			return true;
		}

		/// <summary>
		/// Given a destination view model, navigates to the destination. The object is provided within
		/// <see cref="BaseViewModel.Model" /> property.
		/// <para>
		/// In order to support navigating from and to this <see cref="BaseViewModel" /> the overloaded methods
		/// <see cref="NavigateTo" /> and <see cref="NavigateFrom" /> must be overridden.
		/// </para>
		/// </summary>
		/// <param name="closing">if set to <c>true</c>, this is the last chance to navigate from this view model.</param>
		/// <returns><c>true</c>, if navigated was successful, <c>false</c> otherwise.</returns>
		public override bool NavigateFrom(bool closing)
		{
			Model.Changed -= ElementOnChanged;
			Model.ValueUpdated -= ElementOnValueUpdated;

			return true;
		}

		#endregion
	}
}
