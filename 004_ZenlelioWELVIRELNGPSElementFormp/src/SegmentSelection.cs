/*
 * Holds a three-state choice of formplot segments: all of them, none of them, or an explicit set
 * of names. A plain segment name or "segment-characteristic" pair is matched by IsSegmentSelected,
 * and equality and hashing treat the names as an unordered set. Serialize writes either an All
 * boolean or a Names list joined with the invariant list separator. Deserialize reads that list
 * back, and an empty list yields None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots {
    [EditorProperty( PresenterType = typeof( Property.ViewModels.SegmentSelectionPropertyViewModel ) )]
    public class SegmentSelection {
        public SegmentSelection() {
            _SelectAll = true;
        }

        public SegmentSelection(bool selectAll) {
            _SelectAll = selectAll;
        }

        /// <summary>
        /// Any non-empty name set leaves _SelectAll null, which marks an explicit selection; an
        /// empty set becomes the None state instead.
        /// </summary>
        public SegmentSelection(IEnumerable<string> segmentNames) {
            _SelectedNames = new HashSet<string>( segmentNames );
            if (_SelectedNames.IsEmpty() == true) {
                _SelectedNames = null;
                _SelectAll = false;
            }
        }

        /// <summary>
        /// Each entry is stored as segment name, "-", then characteristic, so segment "A" with
        /// characteristic "X" becomes "A-X".
        /// </summary>
        public SegmentSelection(IEnumerable<(Segment segment, string characteristic)> segments) {
            _SelectedNames = new HashSet<string>();
            _SelectedNames.UnionWith( segments.Select( s => s.segment.Name + _Limiter + s.characteristic ) );
            if (_SelectedNames.IsEmpty() == true) {
                _SelectedNames = null;
                _SelectAll = false;
            }
        }

        /// <summary>
        /// Lazily created shared instances, so Deserialize returns the same All or None object each
        /// time.
        /// </summary>
        public static SegmentSelection All => _All ?? ( _All = new SegmentSelection( true ) );

        public static SegmentSelection None => _None ?? ( _None = new SegmentSelection( false ) );

        public bool AllSelected => _SelectAll.HasValue && _SelectAll.Value;

        public bool NoneSelected => _SelectAll.HasValue && !_SelectAll.Value;

        public ReadOnlyList<string> SelectedNames =>
            _SelectedNames == null
                ? new ReadOnlyList<string>()
                : new ReadOnlyList<string>( _SelectedNames );

        /// <summary>
        /// Because || binds tighter than ??, a set _SelectAll answers alone; otherwise the name
        /// set, never null in that state, is checked for the bare name or the composed pair.
        /// </summary>
        public bool IsSegmentSelected(Segment segment, string characteristic) =>
            _SelectAll ?? _SelectedNames.Contains( segment.Name ) || _SelectedNames.Contains( segment.Name + _Limiter + characteristic );

        /// <summary>
        /// XOR over the names ignores their order, which keeps the hash consistent with the set
        /// comparison in Equals.
        /// </summary>
        public override int GetHashCode() => _SelectAll.GetHashCode() ^ ( _SelectedNames?.Aggregate( 0, (hash, name) => hash ^ ( name?.GetHashCode() ?? 0 ) ) ?? 0 );

        public override bool Equals(object obj) {
            if (ReferenceEquals( this, obj ) == true)
                return true;

            var other = obj as SegmentSelection;
            if (other == null)
                return false;

            // An all or none selection never equals a selection of names, since only one of the
            // two fields is set per instance.
            if (_SelectAll.HasValue == true && other._SelectAll.HasValue == true)
                return _SelectAll.Value.Equals( other._SelectAll.Value );
            if (_SelectedNames != null && other._SelectedNames != null)
                return _SelectedNames.SetEquals( other._SelectedNames );

            return false;
        }

        public override string ToString() => ToString( false );

        string ToString(bool serialize) {
            if (AllSelected)
                return AllSegmentsSelectedString;
            if (NoneSelected)
                return NoSegmentsSelectedString;

            // For display, names are joined with the invariant separator "," plus a space, e.g.
            // "A, B-X"; serialized text omits the space ("A,B-X") so splitting on "," yields the
            // exact names.
            var seperator = serialize ? string.Empty : " ";
            return string.Join( CultureInfo.InvariantCulture.TextInfo.ListSeparator + seperator, _SelectedNames.ToArray() );
        }

        public static bool operator ==(SegmentSelection a, SegmentSelection b) {
            if (ReferenceEquals( a, b ) == true)
                return true;
            if (a is null || b is null)
                return false;
            return a.Equals( b );
        }

        public static bool operator !=(SegmentSelection a, SegmentSelection b) => !( a == b );

        public void Serialize(IWritableNode node) {
            if (_SelectAll.HasValue)
                node.WriteBooleanElement( nameof( SegmentSelection.All ), _SelectAll.Value );
            else
                node.WriteStringElement( NamesElement, ToString( true ) );
        }

        public static SegmentSelection Deserialize(IReadableNode rootNode) {
            // If no recognised element is found the result is All, and a later element overrides
            // an earlier one.
            var result = All;

            foreach (var node in rootNode.ReadNodes())
                switch (node.Name) {
                    case nameof( SegmentSelection.All ):
                        result = node.ReadBooleanElement() ? All : None;
                        break;
                    case NamesElement:
                        // Empty entries are dropped, so an empty Names string goes through the
                        // name constructor and becomes None.
                        result = new SegmentSelection( node.ReadStringElement().Split( new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries ) );
                        break;
                }
            return result;
        }

        const string NamesElement = "Names";

        static readonly string AllSegmentsSelectedString = ResourceHelper.Get<SegmentSelection>( "All" );
        static readonly string NoSegmentsSelectedString = ResourceHelper.Get<SegmentSelection>( "None" );
        static string _Limiter = "-";

        static SegmentSelection _All;
        static SegmentSelection _None;
        readonly bool? _SelectAll;
        readonly HashSet<string> _SelectedNames;
    }
}
