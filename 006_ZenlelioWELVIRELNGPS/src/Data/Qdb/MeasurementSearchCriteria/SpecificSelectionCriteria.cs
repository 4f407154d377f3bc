/*
 * Holds an optional attribute condition, an optional array of measurement UUIDs and a limiting
 * flag for a search, and forwards change events from the attribute condition as its own Changed
 * event. Only replacing the attribute condition or a change inside it raises Changed; setting the
 * UUIDs or the flag raises nothing. Serialize and Deserialize map the three values to named XML
 * elements.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SpecificSelectionCriteria : ISerializable
    {
        private AttributeConditionDescription _SpecificAttributeConditionSearch;

        public SpecificSelectionCriteria()
        {
        }

        public SpecificSelectionCriteria( AttributeConditionDescription specificAttributeConditionSearch )
        {
            SpecificAttributeConditionSearch = specificAttributeConditionSearch;
        }

        public SpecificSelectionCriteria( IEnumerable<Guid> specificMeasUuidSearch, bool isLimitingSearchResult = false )
        {
            if( specificMeasUuidSearch != null )
            {
                // The input is copied into a new array, so later changes to the caller's sequence
                // do not reach this object; a null sequence leaves SpecificMeasUuidSearch null.
                SpecificMeasUuidSearch = new List<Guid>( specificMeasUuidSearch ).ToArray();
            }

            IsLimitingSearchResult = isLimitingSearchResult;
        }

        public event EventHandler<ChangeRaisedEventArgs> Changed;

        public bool IsLimitingSearchResult { get; set; }

        public AttributeConditionDescription SpecificAttributeConditionSearch
        {
            get => _SpecificAttributeConditionSearch;
            set
            {
                // The handler is removed from the old condition before the swap, so a replaced
                // condition no longer raises Changed here, and assigning null only detaches.
                if( _SpecificAttributeConditionSearch is not null )
                {
                    _SpecificAttributeConditionSearch.Changed -= SpecificAttributeConditionSearchOnChanged;
                }

                _SpecificAttributeConditionSearch = value;

                if( _SpecificAttributeConditionSearch is not null )
                {
                    _SpecificAttributeConditionSearch.Changed += SpecificAttributeConditionSearchOnChanged;
                }
            }
        }

        public Guid[] SpecificMeasUuidSearch { get; set; }

        private void SpecificAttributeConditionSearchOnChanged( object sender, EventArgs eventArgs )
        {
            // The original sender is passed on as the raisedBy value of the event arguments.
            RaiseChanged( sender );
        }

        private void RaiseChanged( object raisedBy )
        {
            Changed?.Invoke( this, new ChangeRaisedEventArgs( raisedBy ) );
        }

        public void Serialize( IWritableNode node )
        {
            if( SpecificAttributeConditionSearch is not null )
            {
                node.PushNode( nameof( SpecificAttributeConditionSearch ) );
                SpecificAttributeConditionSearch.Serialize( node );
                node.PopNode();
            }

            if( !SpecificMeasUuidSearch.IsNullOrEmpty() )
            {
                node.PushNode( nameof( SpecificMeasUuidSearch ) );
                foreach( var measurementUuid in SpecificMeasUuidSearch )
                {
                    // Each UUID is written as a child named Guid; the limiting flag below is
                    // always written, even when false.
                    node.WriteGuidElement( nameof( Guid ), measurementUuid );
                }

                node.PopNode();
            }

            node.WriteBooleanElement( nameof( IsLimitingSearchResult ), IsLimitingSearchResult );
        }

        public bool Deserialize( IReadableNode node )
        {
            if( node.Name == nameof( SpecificMeasUuidSearch ) )
            {
                SpecificMeasUuidSearch = node.ReadGuidElementList();
            }
            else if( node.Name == nameof( IsLimitingSearchResult ) )
            {
                IsLimitingSearchResult = node.ReadBooleanElement();
            }
            else if( node.Name == nameof( SpecificAttributeConditionSearch ) )
            {
                // Assigning through the property attaches the change handler, and ConvertTo56 then
                // receives the stored node's version.
                SpecificAttributeConditionSearch = AttributeConditionDescription.Deserialize( node );
                SpecificAttributeConditionSearch.ConvertTo56( node.Version );
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
