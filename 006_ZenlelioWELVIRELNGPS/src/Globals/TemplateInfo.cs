/*
 * Holds an identifier, name and description and writes them to an XML node as Id, Name and
 * Description string elements. Reading works node by node: BeginDeserialization clears the
 * identifier, then Deserialize stores the value of any node named Id, Name or Description and
 * returns false for other names. Equality and hashing look only at the identifier, trimmed and
 * compared case-insensitively, so name and description never affect them.
 */
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    public abstract class TemplateInfo : IExtendedSerializable
    {
        #region CTor

        protected TemplateInfo(string identifier, string name, string description = null)
        {
            Identifier = identifier;
            Name = name;
            Description = description;
        }

        #endregion

        public string Identifier { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        #region Equality

        public override bool Equals(object obj)
        {
            return this.Equals(obj as TemplateInfo);
        }

        public bool Equals(TemplateInfo other)
        {
            if (other == null) return false;
            // A null identifier counts as empty, so " Abc " equals "abc", and null equals "" or "
            // ".
            return string.Equals((Identifier ?? "").Trim(), (other.Identifier ?? "").Trim(), System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Hashes the same trimmed, case-insensitive form that Equals compares, so equal
            // instances get equal hash codes.
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode((Identifier ?? "").Trim());
        }

        #endregion Equality

        public override string ToString()
        {
            // Returns the name, which can be null.
            return this.Name;
        }

        #region ISerializable Members

        public virtual void Serialize(IWritableNode node)
        {
            node.WriteStringElement("Id", this.Identifier);
            node.WriteStringElement("Name", this.Name);
            node.WriteStringElement("Description", this.Description);
        }

        public virtual bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "Id":
                    this.Identifier = node.ReadStringElement();
                    return true;

                case "Name":
                    this.Name = node.ReadStringElement();
                    return true;

                case "Description":
                    this.Description = node.ReadStringElement();
                    return true;
            }

            // Returning false for unknown node names lets an override or the caller handle them.
            return false;
        }

        #endregion ISerializable Members

        #region IExtendedSerializable Members

        public virtual void BeginDeserialization(System.Version version)
        {
            // Sets the identifier back to null, so input without an Id element does not keep an
            // earlier value. Name and Description are not reset.
            this.Identifier = null;
        }

        public virtual void EndDeserialization(System.Version version)
        {
        }

        #endregion IExtendedSerializable Members
    }
}
