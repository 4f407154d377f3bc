/*
 * Lets the user edit a list of audit patch work properties without touching the model list until
 * the user saves. The constructor wraps each model entry in its own property view model, and
 * adding, deleting and editing act only on those wrappers. On save, each wrapper writes its values
 * back into its own model entry, and the model list is rebuilt in the wrappers' order. Save then
 * sends a close message carrying true, while cancel sends one carrying false and leaves the model
 * list as it was.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels {

    public class AdditionalAuditPatchWorkPropertyListViewModel : ViewModelBase<AdditionalAuditPatchWorkPropertyList> {

        private AdditionalAuditPatchWorkPropertyViewModel _SelectedProperty;
        private ObservableCollection<AdditionalAuditPatchWorkPropertyViewModel> _Properties;

        public AdditionalAuditPatchWorkPropertyListViewModel( AdditionalAuditPatchWorkPropertyList properties ) : base( properties ) {
            // The collection is separate from Model, so added and removed entries stay local until
            // ExecuteSaveChanges rebuilds the model list.
            _Properties = new ObservableCollection<AdditionalAuditPatchWorkPropertyViewModel>( Model.Select( p => new AdditionalAuditPatchWorkPropertyViewModel( p ) ) );
        }

        public IEnumerable<AdditionalAuditPatchWorkPropertyViewModel> Properties => _Properties;

        public AdditionalAuditPatchWorkPropertyViewModel SelectedProperty {
            get => _SelectedProperty;
            set => Set<AdditionalAuditPatchWorkPropertyViewModel>( ref _SelectedProperty, value );
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand, and none of them keeps state
        /// of its own.
        /// </summary>
        public ICommand AddPropertyCommand => new RelayCommand( AddProperty );

        /// <summary>
        /// Delete can run only while an entry is selected, because its can-execute check reads
        /// SelectedProperty.
        /// </summary>
        public ICommand DeleteItemCommand => new RelayCommand( DeleteSelectedProperty, () => SelectedProperty != null );

        public ICommand SaveChangesCommand => new RelayCommand( ExecuteSaveChanges );

        public ICommand CancelCommand => new RelayCommand( ExecuteCancel );

        public IMessenger Messenger => MessengerInstance;

        [SuppressMessage( "Microsoft.Performance", "CA1822", Justification = "DataBindingRules" )]
        private void AddProperty() {
            // A new entry starts with the placeholder text "#KEY#", goes to the end of the list
            // and is not selected automatically.
            _Properties.Add( new AdditionalAuditPatchWorkPropertyViewModel( new AdditionalAuditPatchWorkProperty( "#KEY#", "", AdditionalAuditPatchWorkPropertyPosition.Left, false, true ) ) );
        }

        private void DeleteSelectedProperty() {
            if ( SelectedProperty != null ) {
                // The old index is kept so the selection can move to a neighbour. With 3 entries,
                // deleting index 2 leaves a count of 2, so the index drops to 1 and the new last
                // entry is selected. Deleting index 0 of 3 selects the entry that moved into slot
                // 0. If the list becomes empty the index becomes -1 and nothing new is selected.
                int index = _Properties.IndexOf( SelectedProperty );
                _Properties.Remove( SelectedProperty );
                if ( index >= _Properties.Count ) {
                    index--;
                }
                if ( index >= 0 ) {
                    SelectedProperty = _Properties[index];
                }
            }
        }

        [SuppressMessage( "Microsoft.Performance", "CA1822", Justification = "DataBindingRules" )]
        private void ExecuteSaveChanges() {
            // The model list is cleared first so that removed entries disappear and the saved
            // order follows the edited list.
            Model.Clear();

            foreach ( AdditionalAuditPatchWorkPropertyViewModel propertyViewModel in _Properties ) {
                // Each wrapper's edited fields are written into its model object before that
                // object is added back.
                propertyViewModel.SaveChangesCommand.Execute( null );
                Model.Add( propertyViewModel.Model );
            }

            // True in the close message marks the dialog as confirmed.
            Messenger.Send( new CloseViewMessage( true ) );
        }

        [SuppressMessage( "Microsoft.Performance", "CA1822", Justification = "DataBindingRules" )]
        private void ExecuteCancel() {
            Messenger.Send( new CloseViewMessage( false ) );
        }
    }
}
