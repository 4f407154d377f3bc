/*
 * Represents a named, colored layer with a sort position, identified by an AmsID, and writes it to
 * XML nodes and reads it back from them. Instances are immutable: each copy constructor replaces
 * one of name, color or sort index and keeps the ID. Equality and hashing depend on the ID alone,
 * so a renamed, recolored or reordered copy still equals its source.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	public sealed class AmsLayer
	{
		private AmsLayer(AmsID id, string name, Color color, int sortIndex)
		{
			ID = id;
			Name = name;
			Color = color;
			SortIndex = sortIndex;
		}

		/// <summary>
		/// Each layer built here gets its own ID from AmsID.Create, so two layers with the same
		/// name and color are still unequal.
		/// </summary>
		public AmsLayer(string name, Color color, int sortIndex = 0) : this(AmsID.Create(), name, color, sortIndex)
		{
		}

		public AmsLayer(AmsLayer other, int sortIndex) : this(other.ID, other.Name, other.Color, sortIndex)
		{
		}

		public AmsLayer(AmsLayer other, string name) : this(other.ID, name, other.Color, other.SortIndex)
		{
		}

		public AmsLayer(AmsLayer other, Color color) : this(other.ID, other.Name, color, other.SortIndex)
		{
		}

		public AmsID ID { get; }
		public string Name { get; }
		public int SortIndex { get; }
		public Color Color { get; }

		public override string ToString()
		{
			// An Empty ID is shown as Default, e.g. a layer named Base with the empty ID prints as
			// "Base [Default]".
			return Name + " [" + (ID == AmsID.Empty ? "Default" : ID.ToString()) + "]";
		}

		public bool Equals(AmsLayer other)
		{
			return other != null && other.ID == ID;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AmsLayer);
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public void Serialize(IWritableNode node)
		{
			ID.Serialize(node, "Id");
			node.WriteStringElement("Name", Name);
			node.WriteColorElement("Color", Color);
			node.WriteIntegerElement("SortIndex", SortIndex);
		}

		public static AmsLayer Deserialize(IReadableNode rootNode)
		{
			// These values stand when an element is absent: without an Id element the layer gets a
			// newly created ID rather than the empty one. Unknown element names are ignored.
			AmsID id = AmsID.Create();
			string name = "";
			Color color = Colors.White;
			int sortIndex = 0;

			foreach (IReadableNode node in rootNode.ReadNodes())
			{
				switch (node.Name)
				{
					case "Id":
						id = AmsID.Deserialize(node);
						break;

					case "Name":
						name = node.ReadStringElement();
						break;

					case "Color":
						color = node.ReadColorElement();
						break;

					case "SortIndex":
						sortIndex = node.ReadIntegerElement();
						break;
				}
			}

			return new AmsLayer(id, name, color, sortIndex);
		}
	}
}
