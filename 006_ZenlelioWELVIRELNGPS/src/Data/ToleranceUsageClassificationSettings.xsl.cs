/*
 * Keeps the ascending threshold values that split tolerance usage into color bands, with one more
 * band than there are thresholds. It writes them as a "RangeLimits" node of "Threshold" elements
 * and reads them back from a node of that name.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;


namespace Zenlelio.WELVIREL.NGPS.Data
{
	using Property.ViewModels;

	[EditorProperty( PresenterType = typeof( ToleranceUsageClassificationSettingsPropertyViewModel ) )]
	public sealed class ToleranceUsageClassificationSettings : IExtendedSerializable
	{
		public ToleranceUsageClassificationSettings()
		{
			// Four default thresholds give five colors.
			this.RangeLimits = new double[] { 75, 100, 150, 200 }.ToList();
		}

		public ToleranceUsageClassificationSettings( List<double> rangeLimits )
		{
			// The given list is stored, not copied, so later changes to it show up here.
			this.RangeLimits = rangeLimits;
		}

		public int NumberOfColors => this.RangeLimits.Count + 1;

		public List<double> RangeLimits { get; }

		public bool Equals( ToleranceUsageClassificationSettings other )
		{
			bool equals = false;
			if( other != null )
			{
				// Comparing counts first skips the element check when lengths differ.
				equals = other.NumberOfColors == this.NumberOfColors;
				if( equals )
				{
					// Order counts here, but deserialized lists are sorted, so they compare in
					// ascending order.
					equals = this.RangeLimits.SequenceEqual( other.RangeLimits );
				}
			}
			return equals;
		}

		public override bool Equals( object obj )
		{
			return this.Equals( obj as ToleranceUsageClassificationSettings );
		}

		public override int GetHashCode()
		{
			int hash = 0;

			// Only the count is hashed, so equal objects hash alike, but any two lists of the same
			// length collide.
			hash = hash ^ this.NumberOfColors.GetHashCode();

			return hash;
		}

		#region ISerializable implementation

		public void Serialize( IWritableNode node )
		{
			node.PushNode( "RangeLimits" );
			foreach( var rangeLimit in this.RangeLimits )
			{
				node.WriteDoubleElement( "Threshold", rangeLimit );
			}
			node.PopNode();
		}

		#region IExtendedSerializable implementation

		public bool Deserialize( IReadableNode node )
		{
			if( node.Name == "RangeLimits" )
			{
				this.RangeLimits.Clear();
				// Each child node is read as one double, whatever its name.
				this.RangeLimits.AddRange( from limitNode in node.ReadNodes() select limitNode.ReadDoubleElement() );
				// Sorting keeps the limits ascending even if the stored order is not.
				this.RangeLimits.Sort();

				return true;
			}
			return false;
		}

		public void BeginDeserialization( System.Version version )
		{
			this.RangeLimits.Clear();
		}

		public void EndDeserialization( System.Version version )
		{
		}

		#endregion

		#endregion
	}
}
