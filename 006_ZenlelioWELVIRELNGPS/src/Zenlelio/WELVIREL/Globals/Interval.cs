/*
 * Represents a closed range of doubles, edited in the property grid through
 * IntervalPropertyViewModel and serialized to XML as text. The constructors keep LowerBound no
 * greater than UpperBound, and equality, emptiness and containment all compare with a tolerance of
 * 1e-12. ToString writes the invariant-culture form "[ lower; upper ]" and Parse reads it back, so
 * WriteXml and ReadXml round-trip through that text.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Globals
{
	[EditorProperty(PresenterType = typeof(IntervalPropertyViewModel))]
	[NumericPropertyMetadata(ColumnCount = 2, Step = 0.1, CommitBehavior = CommitBehavior.OnEveryInput)]
	public class Interval : IXmlSerializable
	{
		public static readonly Interval Empty = new Interval(0, 0);

		public Interval()
		{
			LowerBound = UpperBound = 0;
		}

		public Interval(double lowerBound, double upperBound)
		{
			// Bounds given in the wrong order are swapped, so new Interval(5, 2) holds [2; 5].
			if(lowerBound.IsLessThanOrEqualTo(upperBound, 1e-12))
			{
				UpperBound = upperBound;
				LowerBound = lowerBound;
			}
			else
			{
				UpperBound = lowerBound;
				LowerBound = upperBound;
			}
		}

		[I18NName("Prop.UpperBound", typeof(Interval))]
		[I18NDescription("UpperBound", typeof(Interval))]
		[EditorProperty]
		public double UpperBound { get; private set; }

		[I18NName("Prop.LowerBound", typeof(Interval))]
		[I18NDescription("LowerBound", typeof(Interval))]
		[EditorProperty]
		public double LowerBound { get; private set; }

		[Browsable(false)]
		public double Length
		{
			get { return UpperBound - LowerBound; }
		}

		[Browsable(false)]
		public bool IsEmpty
		{
			// Any interval whose bounds coincide within the tolerance counts as empty, for example
			// [3; 3], not only Empty.
			get { return Length.IsEqualTo(0, 1e-12); }
		}

		public bool Contains(double value)
		{
			// Both ends are inclusive, so Contains(5) is true for [2; 5].
			return (UpperBound.IsGreaterThanOrEqualTo(value, 1e-12)) &&
			       (LowerBound.IsLessThanOrEqualTo(value, 1e-12));
		}

		public override string ToString()
		{
			return ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public string ToString(IFormatProvider provider)
		{
			return new StringBuilder("[ ").Append(LowerBound.ToString(provider)).
			                               Append("; ").
			                               Append(UpperBound.ToString(provider)).
			                               Append(" ]").
			                               ToString();
		}

		public static Interval Parse(string s)
		{
			// For "[ 2; 5 ]" the split yields "", " 2", " 5 " and "", so indices 1 and 2 hold the
			// bounds, and double.Parse accepts the surrounding spaces.
			var split = s.Split('[', ';', ']');
			double lowerBound = double.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
			double upperBound = double.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture);
			return new Interval(lowerBound, upperBound);
		}

		public static bool operator ==(Interval v1, Interval v2)
		{
			// When either side is null, the result is true only if both are null.
			if( !ReferenceEquals(v1, null) && !ReferenceEquals(v2, null))
			{
				return v1.LowerBound.IsEqualTo(v2.LowerBound, 1e-12) && v1.UpperBound.IsEqualTo(v2.UpperBound, 1e-12);
			}

			return ReferenceEquals(v1, v2);
		}

		public static bool operator !=(Interval v1, Interval v2)
		{
			return !(v1 == v2);
		}

		public override bool Equals(object obj)
		{
			var interval = obj as Interval;
			return (interval != null) && (this == interval);
		}

		public override int GetHashCode()
		{
			return UpperBound.GetHashCode() ^ LowerBound.GetHashCode();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(ToString());
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// ReadElementString consumes the whole element, and its text must be in the form
			// ToString writes.
			Interval interval = Parse(reader.ReadElementString());
			LowerBound = interval.LowerBound;
			UpperBound = interval.UpperBound;
		}
	}
}
