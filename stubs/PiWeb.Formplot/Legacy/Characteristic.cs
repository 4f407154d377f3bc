// Stand-in for the outside legacy form plot model (Zenlelio.WELVIREL.PiWeb.Formplot.Legacy): the older XML form plot
// data (formplotdata.xml, root element Characteristic or MultiCharacteristic), plain classes for XML serialization.
// The helper classes are named Characteristic* so they never clash with the current model's names
// (Property, Segment) in files that import both namespaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.Legacy
{
	public abstract class CharacteristicBase
	{
		[XmlAttribute]
		public string Name { get; set; }
	}

	[XmlRoot( "Characteristic" )]
	public class Characteristic : CharacteristicBase
	{
		[XmlAttribute( "Type" )]
		public FormplotTypes FormplotType { get; set; }

		[XmlElement]
		public double? DefaultErrorScaling { get; set; }

		[XmlElement]
		public double? LowerTolerance { get; set; }

		[XmlElement]
		public double? UpperTolerance { get; set; }

		[XmlArray( "Properties" ), XmlArrayItem( "Property" )]
		public CharacteristicPropertyList Properties { get; set; } = new CharacteristicPropertyList();

		[XmlArray( "Segments" ), XmlArrayItem( "Segment" )]
		public List<CharacteristicSegment> Segments { get; set; } = new List<CharacteristicSegment>();
	}

	[XmlRoot( "MultiCharacteristic" )]
	public class MultiCharacteristic : CharacteristicBase
	{
		[XmlArray( "Characteristics" ), XmlArrayItem( "Characteristic" )]
		public List<Characteristic> Characteristics { get; set; } = new List<Characteristic>();
	}

	public class CharacteristicProperty
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Value { get; set; }

		[XmlAttribute]
		public string Description { get; set; }
	}

	public class CharacteristicPropertyList : List<CharacteristicProperty>
	{
		/// <summary>
		/// The first property with the given name, or null.
		/// </summary>
		public CharacteristicProperty this[ string name ] => this.FirstOrDefault( p => string.Equals( p.Name, name, StringComparison.Ordinal ) );
	}

	public class CharacteristicSegment
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public SegmentTypes Type { get; set; }

		[XmlElement( "Point" )]
		public List<CharacteristicPoint> Points { get; set; } = new List<CharacteristicPoint>();
	}

	/// <summary>
	/// A point: its numbers in the order of the current point class of the plot type, separated by spaces.
	/// </summary>
	public class CharacteristicPoint
	{
		[XmlAttribute]
		public string Values { get; set; }

		[XmlAttribute]
		public int State { get; set; }
	}
}
