/*
 * Lets a property grid edit string key/value page information for one or more selected models at
 * once. Each model's entries, plus a list of blank placeholder rows, are wrapped in editors and
 * merged into _MergeTable, whose positions match the StringPairViewModel rows in Items. Row edits
 * go back through the merge table, and each change is wrapped in
 * FirePropertyChanging/FirePropertyChanged on the connector. RefreshRequested rebuilds the merge,
 * then marks which rows occur in every model, validates keys and picks the preview.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using GalaSoftRelayCommand = GalaSoft.MvvmLight.CommandWpf.RelayCommand;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    using System.Linq;
    using System.Windows.Input;
    using PiWeb.PropertyGrid.Connector;

    public partial class AdditionalPageInformationPropertyViewModel : PropertyViewModelBase<AdditionalPageInformation>, IStringDictionaryViewModel
    {
        /// <summary>
        /// Pairs match across models only when Pair.Comparer says so: same placeholder flag, same
        /// key ignoring case, and exactly equal value.
        /// </summary>
        private readonly IMergeList<Pair> _MergeTable = new MergeList<Pair>( new DefaultMergeStrategy<Pair>( Pair.Comparer, true ) );
        /// <summary>
        /// Rows added by the insert command that have no valid key yet; they live only here, not in
        /// any model.
        /// </summary>
        private readonly IList<Pair> _UnreferencedItems = new List<Pair>();

        /// <summary>
        /// Items[i] is assumed to describe _MergeTable[i]; every handler below maps a row to its
        /// entry through the shared index.
        /// </summary>
        public ObservableCollection<StringPairViewModel> Items { get; } = new ObservableCollection<StringPairViewModel>();

        public AdditionalPageInformationPropertyViewModel( IPropertyConnector<AdditionalPageInformation> model, IPropertyMetadata? metadata = null )
           : base( model, metadata )
        {
            InsertCommand = new GalaSoftRelayCommand( ExecuteInsert );
            RemoveCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<StringPairViewModel>( ExecuteRemove );

            // This is hooked up before the first Refresh so that changes produced by that refresh
            // reach the handler.
            _MergeTable.ListChanged += MergeTableOnListChanged;

            Refresh();
        }

        public ICommand InsertCommand { get; }

        public ICommand RemoveCommand { get; }

        private void ItemOnPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // The row's position in Items picks the merge entry, so the two collections must stay
            // aligned.
            var vm = (StringPairViewModel)sender;
            int index = Items.IndexOf( vm );
            var entry = _MergeTable[index];

            if( !entry.Element.IsUnreferenced )
            {
                switch( e.PropertyName )
                {
                    case nameof( StringPairViewModel.Key ):
                    case nameof( StringPairViewModel.Value ):
                        ReplaceInformation( entry, new Pair( vm.Key, vm.Value ) );
                        break;

                    case nameof( StringPairViewModel.IsCommon ):
                        // Ticking IsCommon adds the entry to every model that does not yet hold
                        // it.
                        AddInformationToAll( entry );
                        break;
                }
            }
            else
            {
                // A placeholder becomes real only when its key is valid. It is then taken out of
                // the placeholder list, filled in, flagged as referenced and added through the
                // merge table. An invalid key just triggers a Refresh.
                if( IsValidItem( vm ) )
                {
                    _UnreferencedItems.Remove( entry.Element );
                    entry.Element.Key = vm.Key;
                    entry.Element.Value = vm.Value;
                    entry.Element.IsUnreferenced = false;

                    AddInformation( entry.Element );
                }
                else
                    Refresh();
            }
        }

        /// <summary>
        /// Rejects a blank key and any key already used by another row when compared ignoring case,
        /// so "Part" and "PART" clash.
        /// </summary>
        private bool IsValidItem( StringPairViewModel item )
        {
            if( string.IsNullOrWhiteSpace( item.Key ) )
                return false;

            return Items.All( i => i == item || !System.StringComparer.InvariantCultureIgnoreCase.Equals( i.Key, item.Key ) );
        }

        protected override void RefreshRequested()
        {
            // One editor per selected model, plus a final editor over the placeholders, so
            // placeholder rows take part in the merge.
            IEnumerable<InformationEditor> references = from info in Model.Values
                                                        select new InformationEditor( info );
            IEnumerable<InformationEditor> all = references.Append( new InformationEditor( _UnreferencedItems ) );
            _MergeTable.Refresh( all );

            bool common = true;
            int count = Model.Values.Count();
            for( var i = 0; i < _MergeTable.Count; i++ )
            {
                StringPairViewModel vm = Items[i];
                var entry = _MergeTable[i];

                // A row is common if it is a placeholder or if the number of models holding it
                // equals the number of selected models. With 3 pages and a pair held by 2, 2 ≠ 3,
                // so it is not common and the preview shows different values.
                vm.IsCommon = entry.Element.IsUnreferenced || _MergeTable.GetElements( entry ).Count() == count;
                common &= vm.IsCommon;
            }

            Validate();

            HasDifferentValues = !common;
            if( HasDifferentValues )
                Preview = new DifferentValuesPreviewModel();
            else
                Preview = new PreviewModel( $"{_MergeTable.Count - _UnreferencedItems.Count} {ResourceHelper.Get<AdditionalPageInformationPropertyViewModel>( "Information" )}" );
        }

        private void ExecuteInsert()
        {
            // The new pair has empty key and value, and Refresh puts it into the merge so it
            // appears as a row.
            _UnreferencedItems.Add( new Pair { IsUnreferenced = true } );
            Refresh();
        }

        private void ExecuteRemove( StringPairViewModel item )
        {
            int index = Items.IndexOf( item );
            var entry = _MergeTable[index];
            // Placeholders are dropped locally; real entries are removed from the models through
            // the merge table.
            if( entry.Element.IsUnreferenced )
            {
                _UnreferencedItems.Remove( entry.Element );
                Refresh();
            }
            else
                RemoveInformation( entry );
        }

        protected override void CommandsRequested( IList<CommandInfo> commands )
        {
            commands.Add( new CommandInfo( CommandInfo.Rules.Copy, CanCopy ) );
            commands.Add( new CommandInfo( CommandInfo.Rules.Paste, CanPaste ) );
        }

        private bool CanCopy( bool performExecute )
        {
            // Copying is only offered when all selected models agree, because only then does
            // Model.Value stand for the whole selection.
            bool canExecute = !HasDifferentValues;
            if( canExecute && performExecute )
                SerializableClipboardHelper.Store( Model.Value );

            return canExecute;
        }

        private bool CanPaste( bool performExecute )
        {
            bool canExecute = SerializableClipboardHelper.HasDataFor<AdditionalPageInformation>();
            if( canExecute && performExecute )
            {
                AdditionalPageInformation clipboard = SerializableClipboardHelper.Get<AdditionalPageInformation>( true );
                if( clipboard != null )
                {
                    Model.FirePropertyChanging();

                    // Pasting replaces the content: every selected model is cleared, then receives
                    // each clipboard entry.
                    foreach( AdditionalPageInformation info in Model.Values )
                    {
                        info.Clear();
                        foreach( KeyValuePair<string, string> entry in clipboard )
                            info.SetValue( entry.Key, entry.Value );
                    }

                    Model.FirePropertyChanged();
                }
            }

            return canExecute;
        }

        private void Validate()
        {
            // The capacity is 2 because at most two messages are added.
            var errors = new List<string>( 2 );

            bool hasInvalidName = Items.Any( item => string.IsNullOrWhiteSpace( item.Key ) && !string.IsNullOrWhiteSpace( item.Value ) );
            if( hasInvalidName )
                errors.Add( ResourceHelper.Get<AdditionalPageInformationPropertyViewModel>( "InvalidName" ) );

            IGrouping<string, StringPairViewModel>[] groups = Items.GroupBy( item => item.Key, System.StringComparer.InvariantCultureIgnoreCase ).ToArray();

            // Counts distinct non-blank keys (ignoring case) against non-blank rows. Keys "a",
            // "A", "b" give 2 groups against 3 rows, which is a duplicate.
            bool hasDuplicateKeys = groups.Count( item => !string.IsNullOrWhiteSpace( item.Key ) ) < Items.Count( item => !string.IsNullOrWhiteSpace( item.Key ) );
            if( hasDuplicateKeys )
                errors.Add( ResourceHelper.Get<AdditionalPageInformationPropertyViewModel>( "DuplicateName" ) );

            // Without errors EditorInfo is cleared; otherwise both messages are shown in a single
            // warning, one per line.
            EditorInfo = errors.IsEmpty() ? null : EditorInfo.Warning( string.Join( System.Environment.NewLine, errors ) );
        }

        private void AddInformation( Pair pair )
        {
            // Changing is raised before the merge table is changed and Changed after it; the next
            // three helpers keep the same order.
            Model.FirePropertyChanging();

            _MergeTable.Add( pair );

            Model.FirePropertyChanged();
        }

        private void ReplaceInformation( IMergeListEntry<Pair> entry, Pair pair )
        {
            Model.FirePropertyChanging();

            _MergeTable.Replace( entry, pair );

            Model.FirePropertyChanged();
        }

        private void RemoveInformation( IMergeListEntry<Pair> entry )
        {
            Model.FirePropertyChanging();

            _MergeTable.Remove( entry );

            Model.FirePropertyChanged();
        }

        private void AddInformationToAll( IMergeListEntry<Pair> entry )
        {
            Model.FirePropertyChanging();

            _MergeTable.AddIfNotExists( entry );

            Model.FirePropertyChanged();
        }

        public IPreviewModel? Preview
        {
            get => _Preview;
            private set => Set( ref _Preview, value );
        }

        private IPreviewModel? _Preview;

        /// <summary>
        /// Adapts a single AdditionalPageInformation to the merge editor. Reads come from a Pair
        /// snapshot taken at construction, and writes go straight to the dictionary.
        /// </summary>
        private class InformationEditor : ElementEditor<Pair>
        {
            private readonly AdditionalPageInformation _Information;

            public InformationEditor( AdditionalPageInformation information )
               : base( information.Select( entry => new Pair( entry.Key, entry.Value ) ).ToList() )
            {
                _Information = information;
            }

            /// <summary>
            /// Placeholder editor: it wraps the list itself, and its writes go to a new private
            /// dictionary that is not tied to any model.
            /// </summary>
            public InformationEditor( IList<Pair> information )
               : base( information )
            {
                _Information = new AdditionalPageInformation();
            }

            public override Pair this[int index]
            {
                get => Elements[index];

                set
                {
                    // The old key is removed before the new one is set, so a renamed key leaves no
                    // stale entry. The snapshot pair is then updated in place to match.
                    Pair element = Elements[index];
                    _Information.RemoveValue( element.Key );

                    _Information.SetValue( value.Key, value.Value );

                    element.Key = value.Key;
                    element.Value = value.Value;
                }
            }

            public override void Add( Pair element ) => _Information.SetValue( element.Key, element.Value );

            public override void RemoveAt( int index ) => _Information.RemoveValue( Elements[index].Key );
        }

        private class Pair
        {
            /// <summary>
            /// Null key or value become empty strings, so Key and Value are never null.
            /// </summary>
            public Pair( string? key = null, string? value = null )
            {
                Key = key ?? string.Empty;
                Value = value ?? string.Empty;
            }

            public string Key { get; set; }
            public string Value { get; set; }
            public bool IsUnreferenced { get; set; }

            public static readonly IEqualityComparer<Pair> Comparer = new PairComparer();

            private class PairComparer : IEqualityComparer<Pair>
            {
                /// <summary>
                /// Keys are compared ignoring case with the invariant culture, while values must
                /// match exactly, so ("a","x") equals ("A","x") but not ("a","X").
                /// </summary>
                public bool Equals( Pair? x, Pair? y )
                {
                    return x!.IsUnreferenced == y!.IsUnreferenced
                           && System.StringComparer.InvariantCultureIgnoreCase.Equals( x.Key, y.Key )
                           && x.Value == y.Value;
                }

                public int GetHashCode( Pair obj )
                {
                    return obj.Key.GetHashCode() ^ obj.Value.GetHashCode();
                }
            }
        }
    }
}
