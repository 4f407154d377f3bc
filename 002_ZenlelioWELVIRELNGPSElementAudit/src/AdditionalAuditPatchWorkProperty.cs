/*
 * Describes one extra column for an audit patch-work table: its name, display text, visibility,
 * side, divider role and width. Serialize writes it as XML child elements, and Deserialize reads
 * it back one element at a time. The element names written by Serialize must match the case labels
 * in Deserialize, or saved values are dropped on load.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
    public class AdditionalAuditPatchWorkProperty : ISerializable {
        /// <summary>
        /// Leaves Visible false and Position at its default enum value, unlike the other
        /// constructor, whose defaults are Left and visible. Deserialization then sets whichever
        /// elements are present.
        /// </summary>
        public AdditionalAuditPatchWorkProperty() {}

        public AdditionalAuditPatchWorkProperty(string name, string description, AdditionalAuditPatchWorkPropertyPosition position = AdditionalAuditPatchWorkPropertyPosition.Left, bool actsAsDividerColumn = false, bool visible = true) {
            this.Name = name;
            this.Description = description;
            this.Position = position;
            this.Visible = visible;
            this.ActsAsDividerColumn = actsAsDividerColumn;
        }

        public string Name { get; set;}

        public string Description { get; set; }

        public bool Visible { get; set; }

        public bool ActsAsDividerColumn { get; set; }

        public AdditionalAuditPatchWorkPropertyPosition Position { get; set; }

        public UnitValue ColumnWidth { get; set; }

        /// <summary>
        /// Starts true, so data saved without an AutoColumnWidth element loads with automatic
        /// width.
        /// </summary>
        public bool AutoColumnWidth { get; set; } = true;

        public void Serialize(IWritableNode node) {
            node.WriteStringElement("Name", this.Name);
            node.WriteStringElement("Description", this.Description);
            node.WriteBooleanElement("Visible", this.Visible);
            node.WriteBooleanElement("ActsAsDividerColumn", this.ActsAsDividerColumn);
            node.WriteEnumElement("Position", this.Position);
            node.WriteBooleanElement("AutoColumnWidth", this.AutoColumnWidth);
            node.WriteSerializableElement("ColumnWidth", this.ColumnWidth);
        }

        /// <summary>
        /// Handles one child node per call, chosen by its element name. Returns false for any name
        /// it does not know, leaving that node unhandled here.
        /// </summary>
        public bool Deserialize(IReadableNode node) {
            switch (node.Name) {
                case "Name":
                    this.Name = node.ReadStringElement();
                    return true;
                case "Description":
                    this.Description = node.ReadStringElement();
                    return true;
                case "Visible":
                    this.Visible = node.ReadBooleanElement();
                    return true;
                case "ActsAsDividerColumn":
                    this.ActsAsDividerColumn = node.ReadBooleanElement();
                    return true;
                case "Position":
                    this.Position = node.ReadEnumElement<AdditionalAuditPatchWorkPropertyPosition>();
                    return true;
                case "AutoColumnWidth":
                    this.AutoColumnWidth = node.ReadBooleanElement();
                    return true;
                case "ColumnWidth":
                    this.ColumnWidth = node.ReadSerializableElement<UnitValue>();
                    return true;
                default:
                    return false;
            }
        }
    }
}
