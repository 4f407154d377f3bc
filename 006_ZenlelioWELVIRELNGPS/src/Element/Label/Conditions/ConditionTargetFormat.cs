/*
 * Holds the formatting a label switches to when a condition matches: a font, a background brush
 * and a picture background style, plus a set of property names. Serialize writes only what differs
 * from the defaults that the constructor sets. Deserialize is called once per child node and
 * returns true only for the "Properties" and "Label" nodes it understands. Equality compares all
 * four parts, with the property names treated as an unordered set. AdjustProperties sets the
 * names, descriptions and grouping that the property grid shows for the three formatting
 * properties.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

public class ConditionTargetFormat : ISerializable, IPropertyAdjust
{
	public HashSet<string> Properties { get; }

	[EditorProperty(Position = 2)]
	public BrushStyle ResultingBackground { get; set; }

	[EditorProperty(Position = 1)]
	public FontStyle ResultingFont { get; set; }

	[EditorProperty(Position = 3)]
	public PictureBackgroundStyle ResultingBackgroundStyle { get; set; }

	public ConditionTargetFormat()
	{
		Properties = new HashSet<string>();
		ResultingFont = FontStyle.DefaultFontStyle;
		ResultingBackground = Zenlelio.WELVIREL.NGPS.Element.Element.DefaultBackgroundBrush;
		ResultingBackgroundStyle = new PictureBackgroundStyle();
	}

	public override bool Equals(object obj)
	{
		if (!(obj is ConditionTargetFormat conditionTargetFormat))
		{
			return false;
		}
		// SetEquals ignores order, so a set holding "A" and "B" equals one holding "B" and "A".
		if (Properties.SetEquals(conditionTargetFormat.Properties) && ResultingBackground.Equals(conditionTargetFormat.ResultingBackground) && ResultingFont.Equals(conditionTargetFormat.ResultingFont))
		{
			return ResultingBackgroundStyle.Equals(conditionTargetFormat.ResultingBackgroundStyle);
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Properties is left out of the hash. Equal objects still hash alike, because Equals also
		// requires these three parts to match.
		return ResultingBackground.GetHashCode() ^ ResultingFont.GetHashCode() ^ ResultingBackgroundStyle.GetHashCode();
	}

	public void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
	{
		propertyDescriptors["ResultingFont"].Name = ResourceHelper.Get<LabelElement>("Prop.Font");
		propertyDescriptors["ResultingFont"].Description = ResourceHelper.Get<LabelElement>("Font");
		propertyDescriptors["ResultingBackground"].Name = ResourceHelper.Get<Zenlelio.WELVIREL.NGPS.Element.Element>("Prop.BackgroundBrush");
		propertyDescriptors["ResultingBackground"].Description = ResourceHelper.Get<Zenlelio.WELVIREL.NGPS.Element.Element>("BackgroundBrush");
		propertyDescriptors["ResultingBackgroundStyle"].Name = ResourceHelper.Get<LabelDataCondition>("Prop.ResultingBackgroundStyle");
		propertyDescriptors["ResultingBackgroundStyle"].Description = ResourceHelper.Get<LabelDataCondition>("ResultingBackgroundStyle");
		// Shows the background style editor under an "Image" group, collapsed until the user opens
		// it.
		propertyDescriptors["ResultingBackgroundStyle"].EditorProperties = new CompositeEditorPropertyAttribute()
		{
			AddChildrenOfParent = true,
			GroupProperty = "Image",
			Position = 3,
			CollapseChildrenByDefault = true
		};
	}

	public void Serialize(IWritableNode node)
	{
		// An empty set writes no "Properties" node at all, and reading back then leaves the set
		// empty as constructed.
		if (Properties.Count > 0)
		{
			node.PushNode("Properties");
			foreach (string item in Properties)
			{
				node.WriteStringElement("Property", item);
			}
			node.PopNode();
		}
		bool hasCustomFont = ResultingFont != FontStyle.DefaultFontStyle;
		bool hasCustomBackground = ResultingBackground != Zenlelio.WELVIREL.NGPS.Element.Element.DefaultBackgroundBrush;
		// Compares against a freshly built PictureBackgroundStyle, the same value the constructor
		// assigns.
		bool hasCustomBackgroundStyle = !new PictureBackgroundStyle().Equals(ResultingBackgroundStyle);
		// When all three parts equal their defaults, no "Label" node is written, and reading back
		// yields the constructor defaults again.
		if (hasCustomFont || hasCustomBackground || hasCustomBackgroundStyle)
		{
			node.PushNode("Label");
			node.WriteTypeInfo(typeof(LabelElement));
			if (hasCustomBackground)
			{
				node.PushNode("BackgroundBrush");
				ResultingBackground.Serialize(node);
				node.PopNode();
			}
			if (hasCustomFont)
			{
				node.PushNode("FontRes");
				node.WriteResource(ResultingFont);
				node.PopNode();
			}
			if (hasCustomBackgroundStyle)
			{
				node.PushNode("BackgroundStyle");
				node.WriteTypeInfo(ResultingBackgroundStyle);
				ResultingBackgroundStyle.Serialize(node);
				node.PopNode();
			}
			node.PopNode();
		}
	}

	public bool Deserialize(IReadableNode node)
	{
		string name = node.Name;
		// Node names other than "Properties" and "Label" return false so the caller can handle
		// them elsewhere.
		if (!(name == "Properties"))
		{
			if (name == "Label")
			{
				foreach (IReadableNode item in node.ReadNodes())
				{
					switch (item.Name)
					{
					case "FontRes":
						ResultingFont = item.ReadResource<FontStyle>();
						break;
					// Both a "FontRes" resource and a "FontStyle" node are read, although
					// Serialize writes only "FontRes".
					case "FontStyle":
						ResultingFont = Zenlelio.WELVIREL.NGPS.Element.FontStyle.Deserialize(item);
						break;
					case "BackgroundBrush":
						ResultingBackground = BrushStyle.Deserialize(item);
						break;
					case "BackgroundStyle":
					{
						// If the type info does not yield a PictureBackgroundStyle, this child is
						// skipped and the current style is kept.
						if (!(item.CreateObjectFromTypeInfo() is PictureBackgroundStyle pictureBackgroundStyle))
						{
							break;
						}
						item.Deserialize(pictureBackgroundStyle);
						ResultingBackgroundStyle = pictureBackgroundStyle;
						break;
					}
					}
				}
				return true;
			}
			return false;
		}
		// Clearing first makes the names read here replace the set's contents instead of adding to
		// them.
		Properties.Clear();
		Properties.UnionWith(from propertyNode in node.ReadNodes()
			select propertyNode.ReadStringElement());
		return true;
	}
}
