/*
 * Describes a query condition on one attribute definition. It exposes the definition's field type
 * and key, turns raw condition values into display text, compares conditions, and writes and reads
 * them through IWritableNode and IReadableNode. Serialize writes Operation, SpecialOperation and
 * Value as attributes, a ConfigMode element for AmsAttributeConditionDescription, and a Definition
 * child node. Deserialize reads that same layout back and picks the subclass by whether ConfigMode
 * was present. Display conversion and serialization of the definition both branch on whether
 * Definition is a catalog or a plain attribute definition.
 */
using System;
using System.Globalization;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class AttributeConditionDescription : ConditionDescription, IEquatable<AttributeConditionDescription>
	{
		public AttributeConditionDescription()
		{
		}

		public AttributeConditionDescription(AbstractAttributeDefinition def, Operation operation, String value) : base(operation, value)
		{
			this.Definition = def;
		}

		public AttributeConditionDescription(AbstractAttributeDefinition def, SpecialOperation operation) : base(operation)
		{
			this.Definition = def;
		}

		public AbstractAttributeDefinition Definition { get; set; }

		public override FieldType FieldType
		{
			get
			{
				// A missing Definition yields the enum's default value instead of throwing.
				return Definition?.GetFieldType() ?? default;
			}
		}

		public override string SearchKey
		{
			get
			{
				// Null when no Definition is set; otherwise the numeric key as text.
				return Definition?.Key.ToString();
			}
		}

		public override Boolean HasDefinition()
		{
			return Definition != null;
		}

		/// <summary>
		/// Turns one raw value part into display text. If any parse or lookup fails, the empty
		/// catch swallows the error and the raw part is returned unchanged.
		/// </summary>
		protected override String GetConditionValueAsDisplayString(string part, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes)
		{
			string value = part;

			try
			{
				if (Definition is CatalogAttributeDefinition && catalogs != null)
				{
					var catalogAttributeDef = (CatalogAttributeDefinition)Definition;
					// Catalog values hold the entry id as an XML integer. A part "3" selects entry
					// 3, and its description, built from catalogAttributes, is shown only if both
					// the catalogue and the entry exist.
					var id = XmlConvert.ToInt16(part);

					if (catalogs[catalogAttributeDef.Catalog] != null && catalogs[catalogAttributeDef.Catalog][id] != null)
					{
						value = catalogs[catalogAttributeDef.Catalog][id].GetDescription(catalogAttributes);
					}
				}
				else if (Definition is AttributeDefinition)
				{
					var attrDef = (AttributeDefinition)Definition;

					// Key 12005 takes its own path: the part is read as a Guid and looked up
					// directly in catalogs, and the found item's Name is returned without going
					// through the type switch below.
					if (attrDef.Key == 12005)
					{
						var materialType = catalogs[new Guid(part)];
						if (materialType != null)
						{
							value = materialType.Name;
						}

						return value;
					}

					// Integer, Float and DateTime parts are stored in XML invariant form and are
					// re-rendered, e.g. Float "1.5" becomes "1,5" under a comma-decimal culture.
					// Parts of other types stay raw.
					switch (attrDef.Type)
					{
						case AttributeType.Integer:
							var integerValue = XmlConvert.ToInt32(part);
							value = integerValue.ToString();
							break;

						case AttributeType.Float:
							value = XmlConvert.ToDouble(part).ToString(CultureInfo.CurrentCulture);
							break;

						case AttributeType.DateTime:
							value = XmlConvert.ToDateTime(part, XmlDateTimeSerializationMode.RoundtripKind).ToString(CultureInfo.CurrentCulture);
							break;
					}
				}
			}
			catch
			{ }

			return value;
		}

		public override bool Equals(object obj)
		{
			// An object of another type becomes null through as, so it compares unequal.
			return Equals(obj as AttributeConditionDescription);
		}

		public override int GetHashCode()
		{
			// A null Definition contributes 1 and a null Value hashes as an empty string, so null
			// members don't throw.
			return Operation.GetHashCode() ^ (Definition?.GetHashCode() ?? 1) ^ (Value ?? "").GetHashCode();
		}

		public virtual void Serialize(IWritableNode node)
		{
			node.WriteEnumAttribute("Operation", Operation);
			node.WriteEnumAttribute("SpecialOperation", SpecialOperation);
			node.WriteStringAttribute("Value", Value);

			// ConfigMode is written only for the Ams subclass; Deserialize uses its presence to
			// choose which class to create.
			if (this is AmsAttributeConditionDescription amsCondition)
			{
				node.WriteEnumElement("ConfigMode", amsCondition.ConfigMode);
			}

			if (Definition != null)
			{
				node.PushNode(nameof(Definition));
				SerializeDefinition(node);
				node.PopNode();
			}
		}

		private void SerializeDefinition(IWritableNode node)
		{
			node.WriteIntegerAttribute("key", Definition.Key);
			node.WriteStringAttribute("description", Definition.Description);
			node.WriteBooleanAttribute("queryEfficient", Definition.QueryEfficient);

			if (Definition is AttributeDefinition attrDef)
			{
				node.WriteEnumAttribute("type", attrDef.Type);
				node.WriteIntegerAttribute("length", attrDef.Length);
			}
			else if (Definition is CatalogAttributeDefinition catDef)
			{
				node.WriteGuidAttribute("catalogue", catDef.Catalog);
			}
		}

		public static AttributeConditionDescription Deserialize(IReadableNode rootNode)
		{
			// Non-empty element text is treated as a whole serialized condition and parsed through
			// a stream deserializer. The attribute layout below is read only when that text is
			// empty.
			String hexStringContent = rootNode.ReadStringElement();
			if (!String.IsNullOrEmpty(hexStringContent))
			{
				return AttributeConditionDescription.Deserialize(Deserializer.CreateXmlStreamDeserializer(hexStringContent));
			}

			// old format
			String value = rootNode.HasAttribute("Value") ? rootNode.ReadStringAttribute("Value") : null;

			Operation? operation = rootNode.HasAttribute("Operation") ? (Operation?)rootNode.ReadEnumAttribute<Operation>("Operation") : null;
			SpecialOperation? specialOperation = rootNode.HasAttribute("SpecialOperation") ? (SpecialOperation?)rootNode.ReadEnumAttribute<SpecialOperation>("SpecialOperation") : null;

			AmsConfigMode? amsConfig = null;
			AbstractAttributeDefinition attrDef = null;

			foreach (var node in rootNode.ReadNodes())
			{
				switch (node.Name)
				{
					case "ConfigMode":
						amsConfig = node.ReadEnumElement<AmsConfigMode>();
						break;
					case "Definition":
						attrDef = DeserializeDefinition(node);
						break;
				}
			}

			var condition = !amsConfig.HasValue ? new AttributeConditionDescription() : new AmsAttributeConditionDescription()
			{
				ConfigMode = amsConfig.Value,
			};

			condition.Definition = attrDef;
			condition.Value = value;

			// Operation and SpecialOperation are assigned only when their attributes existed, so
			// absent ones keep the defaults from the parameterless constructor.
			if (operation.HasValue)
				condition.Operation = operation.Value;

			if (specialOperation.HasValue)
				condition.SpecialOperation = specialOperation.Value;

			return condition;
		}

		private static AbstractAttributeDefinition DeserializeDefinition(IReadableNode node)
		{
			// Absent attributes fall back to Integer type, false queryEfficient, an empty
			// description and no length. A catalogue attribute produces a
			// CatalogAttributeDefinition, and type and length are then ignored.
			var key = (ushort)node.ReadIntegerAttribute("key");
			var type = node.HasAttribute("type") ? node.ReadEnumAttribute<AttributeType>("type") : AttributeType.Integer;
			var queryEfficient = node.HasAttribute("queryEfficient") && node.ReadBooleanAttribute("queryEfficient");
			var length = node.HasAttribute("length") ? (UInt16?)node.ReadIntegerAttribute("length") : null;
			var description = node.HasAttribute("description") ? node.ReadStringAttribute("description") : "";
			var catalog = node.HasAttribute("catalogue") ? (Guid?)node.ReadGuidAttribute("catalogue") : null;

			if (catalog.HasValue)
			{
				return new CatalogAttributeDefinition()
				{
					Catalog = catalog.Value,
					Description = description,
					Key = key,
					QueryEfficient = queryEfficient,
				};
			}

			// A missing length and an explicit length of 0 both give Length 0, so LengthSpecified
			// keeps the two apart.
			return new AttributeDefinition()
			{
				Length = length ?? 0,
				LengthSpecified = length.HasValue,
				Type = type,
				Description = description,
				Key = key,
				QueryEfficient = queryEfficient,
			};
		}

		public bool Equals(AttributeConditionDescription other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Definitions are compared with AttributeDefinitionComparer.Default rather than by
			// reference, and only then is the comparison passed on to base.Equals.
			if (!AttributeDefinitionComparer.Default.Equals(Definition, other.Definition))
				return false;

			return base.Equals(other);
		}
	}
}
