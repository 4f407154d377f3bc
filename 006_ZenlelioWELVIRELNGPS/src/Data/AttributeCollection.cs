/*
 * Stores attribute values keyed by ushort in a dictionary that is created only when the first
 * value arrives, so an empty collection holds no dictionary at all. Values come in through the
 * constructors, the Attributes setter, the indexer or MergeAttributes, and are read back through
 * GetValue and the typed getters built on it. The setter, the indexer and a non-empty merge call
 * the OnAttributesChanged hook after writing. The constructors do not call it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	[Serializable]
	[DebuggerDisplay( "{" + nameof( AttributesCount ) + "} attributes" )]
	public class AttributeCollection : IAttributeCollection
	{
		#region Construct

		public AttributeCollection()
		{
		}

		public AttributeCollection( AttributeCollection attributes )
		{
			// Copies the other collection's entries into a dictionary of its own, so a later change
			// made through either one stays in that one.
			if( attributes?._Attributes != null )
			{
				AddAttributes( attributes.Attributes );
			}
		}

		public AttributeCollection( IEnumerable<AttributeValue> attributes )
		{
			if( attributes != null )
			{
				AddAttributes( attributes );
			}
		}

		public AttributeCollection( AttributeValue attribute ) 
			: this( new List<AttributeValue>()
			{
				attribute
			} )
		{
		}

		#endregion Construct

		#region Attributes

		public bool HasAttributes
		{
			get
			{
				return _Attributes != null && _Attributes.Count > 0;
			}
		}

		public int AttributesCount
		{
			get
			{
				return _Attributes?.Count ?? 0;
			}
		}

		/// <summary>
		/// The getter builds a new AttributeValue for every stored entry on each read. With no
		/// dictionary it returns an empty array, never null.
		/// </summary>
		public IEnumerable<AttributeValue> Attributes
		{
			get
			{
				return _Attributes?.Select( a => new AttributeValue( a.Key, a.Value ) ) ?? new AttributeValue[0];
			}
			set
			{
				// Assigning replaces the whole content. A null value leaves no dictionary at all.
				// An empty sequence leaves an empty one, and HasAttributes reports false for both.
				_Attributes = null;

				if( value != null )
				{
					AddAttributes( value );
				}
				OnAttributesChanged();
			}
		}

		public object this[ushort key]
		{
			get
			{
				return GetValue( key );
			}
			set
			{
				SetAttribute( key, value );
				OnAttributesChanged();
			}
		}

		/// <summary>
		/// Derived classes override this to react to a change. It runs after the new values are
		/// already stored.
		/// </summary>
		protected virtual void OnAttributesChanged()
		{
		}

		#endregion Attributes

		#region GetAttribute

		/// <summary>
		/// A key that is missing and a key whose stored value is null both give null here.
		/// </summary>
		public AttributeValue? GetAttribute( ushort key )
		{
			object value = this[key];

			if( value == null )
			{
				return null;
			}
			return new AttributeValue( key, value );
		}

		public int? GetInteger( ushort key )
		{
			object value = GetValue( key );

			if( value != null )
			{
				return Convert.ToInt32( value );
			}
			return null;
		}

		public double? GetDouble( ushort key )
		{
			object value = GetValue( key );

			if( value != null )
			{
				return Convert.ToDouble( value );
			}
			return null;
		}

		public string GetString( ushort key )
		{
			object value = GetValue( key );

			if( value != null )
			{
				return Convert.ToString( value );
			}
			// A missing key gives an empty string, not null, unlike the other typed getters.
			return "";
		}

		public DateTime? GetDate( ushort key )
		{
			// This is an unboxing cast. A missing key gives null, but a stored value that is not a
			// DateTime throws InvalidCastException.
			return (DateTime?)GetValue( key );
		}

		#endregion GetAttribute

		#region Merge

		/// <summary>
		/// Each incoming key overwrites an existing value or adds a new entry. Keys not named in
		/// the input stay as they are. Null or empty input changes nothing and does not raise the
		/// hook.
		/// </summary>
		protected internal void MergeAttributes( IEnumerable<AttributeValue> attributes )
		{
			AttributeValue[] attributeArray = attributes?.ToArray() ?? new AttributeValue[0];

			if( attributeArray.Length > 0 )
			{
				SetAttributes( attributeArray );
				OnAttributesChanged();
			}
		}

		private void SetAttributes( IEnumerable<AttributeValue> attributes )
		{
			foreach( AttributeValue attribute in attributes )
			{
				SetAttribute( attribute.Key, attribute.Value );
			}
		}

		/// <summary>
		/// Starts from a new empty dictionary, so whatever was held before is discarded rather than
		/// merged.
		/// </summary>
		private void AddAttributes( IEnumerable<AttributeValue> attributes )
		{
			_Attributes = new SlimDictionary<ushort, object>();

			foreach( AttributeValue attribute in attributes )
			{
				AddAttribute( attribute.Key, attribute.Value );
			}
		}

		/// <summary>
		/// Overwrites any existing value for the key, unlike AddAttribute, which goes through the
		/// dictionary's Add.
		/// </summary>
		private void SetAttribute( ushort key, object value )
		{
			if( _Attributes == null )
			{
				_Attributes = new SlimDictionary<ushort, object>();
			}
			_Attributes[key] = value;
		}

		private void AddAttribute( ushort key, object value )
		{
			if( _Attributes == null )
			{
				_Attributes = new SlimDictionary<ushort, object>();
			}
			_Attributes.Add( key, value );
		}

		#endregion Merge

		#region Implementation

		public object GetValue( ushort key )
		{
			object value = null;

			_Attributes?.TryGetValue( key, out value );

			return value;
		}

		/// <summary>
		/// Stays null until the first write, which every reader above checks for.
		/// </summary>
		private SlimDictionary<ushort, object> _Attributes;

		#endregion Implementation
	}
}
