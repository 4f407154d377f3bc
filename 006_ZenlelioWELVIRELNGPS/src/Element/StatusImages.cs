/*
 * Holds a named set of four status images and reads and writes it through the extended
 * serialization nodes. Serialize writes the name, then each image that is not null as a child node
 * with its raw data, name, MD5 and length. Deserialize handles one node at a time and picks the
 * property by node name, so the order of nodes does not matter. Equality and hash code use only
 * the name.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// A named set of four status images: none, OK, warning and error. Sets are told apart by
	/// their name.
	/// </summary>
	public class StatusImages : IExtendedSerializable
	{
		#region Constructors

		/// <summary>
		/// Nothing is checked here: the name and any of the images may be null.
		/// </summary>
		public StatusImages(string name, MemoryEfficientImage noneImage, MemoryEfficientImage okImage, MemoryEfficientImage warningImage, MemoryEfficientImage errorImage)
		{
			Name = name;
			NoneImage = noneImage;
			OKImage = okImage;
			WarningImage = warningImage;
			ErrorImage = errorImage;
		}

		#endregion

		#region Properties

		public string Name { get; private set; }

		public MemoryEfficientImage NoneImage { get; private set; }

		public MemoryEfficientImage OKImage { get; private set; }

		public MemoryEfficientImage WarningImage { get; private set; }

		public MemoryEfficientImage ErrorImage { get; private set; }

		/// <summary>
		/// The four images in the order None, OK, Warning, Error.
		/// </summary>
		public MemoryEfficientImage[] AllImages => new[] { NoneImage, OKImage, WarningImage, ErrorImage };

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			// Two sets with the same name are equal even when their images differ, which keeps
			// this in line with GetHashCode.
			return obj is StatusImages other && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region IExtendedSerializable

		public void Serialize(IWritableNode node)
		{
			node.WriteStringElement("Name", Name);
			SerializeImage(node, "NoneImage", NoneImage);
			SerializeImage(node, "OKImage", OKImage);
			SerializeImage(node, "WarningImage", WarningImage);
			SerializeImage(node, "ErrorImage", ErrorImage);
		}

		private static void SerializeImage(IWritableNode node, string name, MemoryEfficientImage image)
		{
			// A missing image writes no node, so it reads back as null.
			if (image == null)
				return;

			node.PushNode(name);
			// The callback streams the image's serialized form, and its MD5 and length are passed
			// along with it.
			node.WriteRawData(image, image.Name, true,
				(s, i) =>
				{
					i.SerializedImage.WriteToStream(s);
				},
				true, image.MD5, true, image.Length);
			node.PopNode();
		}

		public bool Deserialize(IReadableNode node)
		{
			// Assigning through the private setters lets a set be filled node by node after
			// construction.
			switch (node.Name)
			{
				case "Name":
					Name = node.ReadStringElement();
					return true;
				case "NoneImage":
					NoneImage = ReadImage(node);
					return true;
				case "OKImage":
					OKImage = ReadImage(node);
					return true;
				case "WarningImage":
					WarningImage = ReadImage(node);
					return true;
				case "ErrorImage":
					ErrorImage = ReadImage(node);
					return true;
				default:
					// False reports the node as not handled, so unknown names set nothing.
					return false;
			}
		}

		private static MemoryEfficientImage ReadImage(IReadableNode node)
		{
			return node.ReadRawData(e => MemoryEfficientImage.CreateInterned(e.GetSerializedObjectBuffer(), e.Name));
		}

		public void BeginDeserialization(Version version)
		{
		}

		public void EndDeserialization(Version version)
		{
		}

		#endregion
	}
}
