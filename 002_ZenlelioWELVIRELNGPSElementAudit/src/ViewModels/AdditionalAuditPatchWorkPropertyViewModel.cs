/*
 * Holds an editable copy of one audit patch work property. The constructor copies every field from
 * the model, and each setter raises change notification through Set without touching the model.
 * ExecuteSaveChanges, reached through SaveChangesCommand, copies all fields back, and the list
 * view model calls it for each entry on save. Column width is stored as a UnitValue but exposed as
 * a double in the display unit. The class also supplies fixed choice lists for positions and keys.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels {

    public class AdditionalAuditPatchWorkPropertyViewModel : ViewModelBase<AdditionalAuditPatchWorkProperty> {

        private string _Name;
        private string _Description;
        private bool _Visible;
        private bool _ActsAsDividerColumn;
        private AdditionalAuditPatchWorkPropertyPosition _Position;
        private bool _AutoColumnWidth;
        private UnitValue _ColumnWidth;
        private readonly UnitValuePropertyMetadataAttribute _ColumnWidthMetadata;

        public AdditionalAuditPatchWorkPropertyViewModel( AdditionalAuditPatchWorkProperty property ) : base( property ) {

            // The metadata sets 0 as the lowest column width and is exposed unchanged through
            // ColumnWidthMetadata.
            _ColumnWidthMetadata = new UnitValuePropertyMetadataAttribute { MinValue = 0 };

            Name = Model.Name;
            Description = Model.Description;
            Visible = Model.Visible;
            ActsAsDividerColumn = Model.ActsAsDividerColumn;
            Position = Model.Position;
            AutoColumnWidth = Model.AutoColumnWidth;
            // The width goes straight into the field, because the ColumnWidth setter takes a
            // double and would restamp it in the display unit. This keeps the model's original
            // unit until the user edits the width.
            _ColumnWidth = Model.ColumnWidth;
        }

        public string Name {
            get => _Name;
            set => Set( ref _Name, value );
        }

        public string Description {
            get => _Description;
            set => Set( ref _Description, value );
        }

        public bool Visible {
            get => _Visible;
            set => Set( ref _Visible, value );
        }

        public bool ActsAsDividerColumn {
            get => _ActsAsDividerColumn;
            set => Set( ref _ActsAsDividerColumn, value );
        }

        public AdditionalAuditPatchWorkPropertyPosition Position {
            get => _Position;
            set => Set( ref _Position, value );
        }

        public bool AutoColumnWidth {
            get => _AutoColumnWidth;
            set => Set( ref _AutoColumnWidth, value );
        }

        public double ColumnWidth {
            // Reading converts the stored value to the display unit, whatever unit it holds.
            get => _ColumnWidth.AsDisplayUnit();
            // Writing wraps the number as a display-unit value, so after any edit the width is
            // saved in the display unit.
            set => Set( ref _ColumnWidth, new UnitValue( value, UnitValue.DisplayUnit ) );
        }

        public UnitValuePropertyMetadataAttribute ColumnWidthMetadata => _ColumnWidthMetadata;

        /// <summary>
        /// Only Left and Right are offered, as a new array on each read.
        /// </summary>
        public IEnumerable<AdditionalAuditPatchWorkPropertyPosition> AvailablePositions => new[]{
            AdditionalAuditPatchWorkPropertyPosition.Left,
            AdditionalAuditPatchWorkPropertyPosition.Right
        };

        [SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Data binding")]
        public IEnumerable<string> WellKnownPropertyKeys => new[] {
            "Supplier",
            "QEngineer",
            "Department",
            "Incidents"
        };

        /// <summary>
        /// The list view model executes this command directly during its own save.
        /// </summary>
        public ICommand SaveChangesCommand => new RelayCommand( ExecuteSaveChanges );

        public override string ToString() {
            // Returns the edited Name, not the model's name, so it is null if Name is null.
            return Name;
        }

        private void ExecuteSaveChanges() {
            Model.Name = Name;
            Model.Description = Description;
            Model.Visible = Visible;
            Model.ActsAsDividerColumn = ActsAsDividerColumn;
            Model.Position = Position;
            Model.AutoColumnWidth = AutoColumnWidth;
            // The raw UnitValue is copied rather than ColumnWidth, so the model gets the stored
            // unit and not a converted double.
            Model.ColumnWidth = _ColumnWidth;
        }
    }
}
