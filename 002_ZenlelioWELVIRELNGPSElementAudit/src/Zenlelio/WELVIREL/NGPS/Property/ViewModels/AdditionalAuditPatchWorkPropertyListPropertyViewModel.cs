/*
 * Connects a property-grid entry for a patch-work property list to an edit dialog and to copy and
 * paste. RunCommand sends a request to show an editor view model built on the current list. The
 * callback writes a new list back to the model only when the dialog result is true. Preview shows
 * the item count and is re-raised on refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using CommandInfo = Zenlelio.WELVIREL.PiWeb.PropertyGrid.CommandInfo;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels {
    public class AdditionalAuditPatchWorkPropertyListPropertyViewModel : PropertyViewModelBase<Element.Audit.AdditionalAuditPatchWorkPropertyList>, IRedirectingViewModel {
        public AdditionalAuditPatchWorkPropertyListPropertyViewModel(IPropertyConnector<Element.Audit.AdditionalAuditPatchWorkPropertyList> model, IPropertyMetadata metadata = null) : base(model, metadata) {
            this.RunCommand = new RelayCommand(this.ShowEditDialog, false);
        }

        public System.Windows.Input.ICommand RunCommand { get; }

        protected override void RefreshRequested() {
            this.RaisePropertyChanged("Preview");
        }

        private void ShowEditDialog() {
            // A null model value is edited as a new empty list, so the dialog always has a list to
            // work on.
            var vm = new AdditionalAuditPatchWorkPropertyListViewModel(this.Model.Value ?? new Element.Audit.AdditionalAuditPatchWorkPropertyList());
            this.Messenger.Send(new RequestViewMessage(vm, this.Callback, true));
        }

        private void Callback(bool? result, INotifyPropertyChanged viewModel) {
            if (result == true) {
                // The edited items are copied into a new list instance and assigned as a whole, so
                // the change reaches the model as a replacement. A false or null result leaves the
                // value untouched.
                this.Model.Value = new Element.Audit.AdditionalAuditPatchWorkPropertyList(((AdditionalAuditPatchWorkPropertyListViewModel) viewModel).Model);
            }
        }

        protected override void CommandsRequested(IList<CommandInfo> commands) {
            commands.Add(new CommandInfo(CommandInfo.Rules.Copy, this.CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.Paste, this.CanPaste));
        }

        /// <summary>
        /// Each predicate both tests availability and, when performExecute is true, carries out the
        /// command. Copying is refused while HasDifferentValues is set or the value is null.
        /// </summary>
        private Boolean CanCopy(Boolean performExecute = false) {
            Boolean canCopy = !this.HasDifferentValues && this.Model.Value != null;

            if (canCopy && performExecute) {
                SerializableClipboardHelper.StoreEnumeration(this.Model.Value);
            }

            return canCopy;
        }

        private Boolean CanPaste(Boolean performExecute = false) {
            // Availability depends only on the clipboard holding an enumeration of patch-work
            // properties. Pasting replaces the whole list, and a null result leaves the value
            // unchanged.
            Boolean clipBoardHasAnyValue = SerializableClipboardHelper.HasEnumerationDataFor<Element.Audit.AdditionalAuditPatchWorkProperty>();

            if (clipBoardHasAnyValue && performExecute) {
                IEnumerable<Element.Audit.AdditionalAuditPatchWorkProperty> values = SerializableClipboardHelper.GetEnumeration<Element.Audit.AdditionalAuditPatchWorkProperty>(instanceResolver: null);
                if (values != null) {
                    this.Model.Value = new Element.Audit.AdditionalAuditPatchWorkPropertyList(values);
                }
            }

            return clipBoardHasAnyValue;
        }

        /// <summary>
        /// Shows the column count as the grid preview text; a null list is shown as zero columns.
        /// </summary>
        public IPreviewModel Preview => new PreviewModel($"{this.Model.Value?.Count ?? 0}");

        public Type RedirectingViewType => typeof(Element.Audit.Views.AdditionalAuditPatchWorkPropertyWindow);
    }
}
