/*
 * Edits an array of HyperRefAction values shared by one or more wrapped elements, showing a
 * one-line preview and opening a separate editor. The owning report is found through the first
 * wrapped Element's Page; both the editor and clipboard paste need it. RunCommand sends the editor
 * a copy of the current actions through the messenger, and Callback writes the result back. Copy
 * and paste are registered as grid commands that go through SerializableClipboardHelper.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class HyperRefActionPropertyViewModel : PropertyViewModelBase<HyperRefAction[]>, IRedirectingViewModel
	{
		/// <summary>
		/// Backing field for Preview; RefreshRequested replaces it on every refresh.
		/// </summary>
		private IPreviewModel _Preview;

		public HyperRefActionPropertyViewModel(IPropertyConnector<HyperRefAction[]> model, IPropertyMetadata metadata = null)
		: base(model, metadata)
		{
			RunCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteRun);
			// Refreshing here sets Preview and HasDifferentValues before the grid first shows the
			// property.
			Refresh();
		}

		public IPreviewModel Preview
		{
			get => _Preview;
			private set => Set(ref _Preview, value, nameof(Preview));
		}

		public System.Windows.Input.ICommand RunCommand { get; }

		/// <summary>
		/// Serves as both the availability check and the action: with performExecute false it only
		/// reports whether copying is possible, with true it also stores the actions. Copying needs
		/// one shared, non-null value.
		/// </summary>
		private bool CanCopy(bool performExecute)
		{
			bool canRun = !HasDifferentValues && Model.Value != null;

			if (canRun && performExecute)
			{
				SerializableClipboardHelper.StoreEnumeration((Model.Value));
			}

			return canRun;
		}

		private bool CanPaste(bool performExecute)
		{
			// Paste is unavailable without a report, because the report's instance resolver is
			// needed to rebuild actions from the clipboard.
			Report reportInstance = (Model.GetWrappedObjects().FirstOrDefault() as Element.Element)?.Page?.Report;

			if (reportInstance == null)
				return false;

			bool canRun = SerializableClipboardHelper.HasEnumerationDataFor<HyperRefAction>();

			if (canRun && performExecute)
			{
				var hyperRefActions = SerializableClipboardHelper.GetEnumeration<HyperRefAction>(reportInstance.ServiceContainer.InstanceResolver);

                if (hyperRefActions != null)
				{
					// Writing Model.Value gives every wrapped object the same pasted array.
					Model.Value = hyperRefActions.ToArray();
				}
			}

			return canRun;
		}

		public Type RedirectingViewType => typeof(HyperRefActionEditorView);

		private void ExecuteRun()
		{
            var reportInstance = (Model.GetWrappedObjects().FirstOrDefault() as Element.Element)?.Page?.Report;

            if (reportInstance == null)
                return;

            HyperRefAction[] values;

            // If the wrapped elements disagree, the editor starts empty. For example, two elements
            // with different action lists open it with no actions.
            if (!Model.Values.HasOneDistinctValue(out values, Comparer))
			{
                values = Array.Empty<HyperRefAction>();
            }

            // The editor gets clones made with the report's instance resolver, not the model's own
            // instances; Model changes only through Callback.
            values = values.Select(action => action.Clone(reportInstance.ServiceContainer
                                                                          .InstanceResolver))
                           .ToArray();

            var viewModel      = new HyperRefEditorViewModel(reportInstance, Model.GetWrappedObjects()
                                                                                  .First() as Element.Element, values);

			Messenger.Send(new RequestViewMessage(viewModel, Callback));
		}

		private void Callback(bool? result, INotifyPropertyChanged viewModel)
		{
			// Only an explicit true result writes back; false or null leaves the property
			// unchanged.
			if (result == true)
			{
				Model.Value  = ((HyperRefEditorViewModel)viewModel).GetHyperRefActions();
			}
		}

		protected override void RefreshRequested()
		{
            // Comparer decides equality, so arrays count as one value only when they hold equal
            // actions in the same order.
            HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value, Comparer);

			if (HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
			}
			else
			{
				// Three preview cases: zero actions shows the "None" resource, one action shows
				// its text, and more use "Multiple", e.g. "Multiple" formatted with 3 for three
				// actions.
				if (value.Length == 0)
				{
					Preview = new PreviewModel(ResourceHelper.Get<HyperRefActionPropertyViewModel>("None"));
				}
				else if (value.Length == 1)
				{
                    var element = Model.GetWrappedObjects().FirstOrDefault() as Element.Element;

					Preview = new PreviewModel(value[0].ToString(element));
				}
				else
				{
					Preview = new PreviewModel(ResourceHelper.Format<HyperRefActionPropertyViewModel>("Multiple", value.Length));
				}
			}
		}

		protected override void CommandsRequested(System.Collections.Generic.IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(action: CommandInfo.Rules.Copy, checkExecute: CanCopy));
			commands.Add(new CommandInfo(action: CommandInfo.Rules.Paste, checkExecute: CanPaste));
		}

        /// <summary>
        /// Shared by every instance; it keeps no state.
        /// </summary>
        private static readonly HyperRefActionComparer Comparer = new();

        private class HyperRefActionComparer: System.Collections.Generic.IEqualityComparer<HyperRefAction []>
        {
            public bool Equals(HyperRefAction [] x, HyperRefAction [] y)
            {
                return System.Linq.Enumerable.SequenceEqual(x, y);
            }

            /// <summary>
            /// The length is enough as a hash, since arrays that SequenceEqual treats as equal
            /// always have equal lengths.
            /// </summary>
            public int GetHashCode(HyperRefAction [] obj)
            {
                return obj.Length;
            }
        }
		
	}
}
