/*
 * Writes a label data formatter as a type-name attribute followed by the formatter's own content.
 * It rebuilds the formatter by creating that type and letting the new object read the node.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;

internal class LabelDataFormatterSerializer : IResourceSerializer<LabelDataFormatter>
{
	public void Serialize(IWritableNode node, LabelDataFormatter value)
	{
		node.WriteStringAttribute("FormatterType", String2Type.TypeToString(value.GetType(), false));
		value.Serialize(node);
	}

	public LabelDataFormatter Deserialize(IReadableNode node)
	{
		string formatterType = node.ReadTypeString("FormatterType");
		if (string.IsNullOrEmpty(formatterType))
		{
			// Falls back to a "Type" attribute when "FormatterType" is absent or empty.
			formatterType = node.ReadTypeString("Type");
		}
		// Activator.CreateInstance needs a public parameterless constructor on the named type.
		LabelDataFormatter result = (LabelDataFormatter)Activator.CreateInstance(String2Type.StringToType(formatterType));
		node.Deserialize(result);
		return result;
	}
}
