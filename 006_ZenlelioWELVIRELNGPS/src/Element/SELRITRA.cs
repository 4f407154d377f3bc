/*
 * Serializes a view matrix and a metadata record together as one XML document under the root
 * element SELRITRA. XmlSerializer maps SELRITRA, SELRITRAView and MIBACAD by its default
 * field-to-element rules. The matrix class instead implements IXmlSerializable and handles its own
 * element. It writes its sixteen floats as attributes in invariant culture. When reading, it picks
 * invariant or German number format depending on whether commas appear in the values.
 */
using System;
using System.Windows.Media.Media3D;
using System.Globalization;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// The root element is named after the class and has no XML namespace, so documents read back
    /// must also use an unqualified SELRITRA root.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SELRITRA
    {
        /// <summary>
        /// Both members start non-null, so a deserialized SELRITRA keeps empty defaults when an element
        /// is absent.
        /// </summary>
        public SELRITRAView View = new SELRITRAView();
        public MIBACAD CAD = new MIBACAD();
    }

    public class SELRITRAView
    {
        /// <summary>
        /// Because SELRITRAViewMatrix implements IXmlSerializable, the serializer creates the
        /// Matrix element and then calls the matrix's own WriteXml and ReadXml instead of mapping
        /// its fields.
        /// </summary>
        public SELRITRAViewMatrix Matrix = new SELRITRAViewMatrix();
    }

    /// <summary>
    /// Each field is stored as a lowercase attribute of the same name on the Matrix element, for
    /// example A23 as a23; the element has no child content.
    /// </summary>
    public class SELRITRAViewMatrix : IXmlSerializable
    {
        public float A11;
        public float A12;
        public float A13;
        public float A14;

        public float A21;
        public float A22;
        public float A23;
        public float A24;

        public float A31;
        public float A32;
        public float A33;
        public float A34;

        public float A41;
        public float A42;
        public float A43;
        public float A44;

        /// <summary>
        /// The serializer has already opened the Matrix element and closes it afterwards, so this
        /// method writes only attributes. Invariant culture writes 1.5 as "1.5" on every machine,
        /// which is the form ReadXml's first path expects.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("a11", A11.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a12", A12.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a13", A13.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a14", A14.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a21", A21.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a22", A22.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a23", A23.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a24", A24.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a31", A31.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a32", A32.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a33", A33.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a34", A34.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a41", A41.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a42", A42.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a43", A43.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("a44", A44.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returning null means no schema is supplied for this type.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Values are read only from the current element's attributes. A first pass tries one
        /// culture for all sixteen values, and any exception reparses all sixteen under German
        /// rules.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                string value11 = reader.GetAttribute("a11");
                string value12 = reader.GetAttribute("a12");
                string value13 = reader.GetAttribute("a13");
                string value14 = reader.GetAttribute("a14");
                string value21 = reader.GetAttribute("a21");
                string value22 = reader.GetAttribute("a22");
                string value23 = reader.GetAttribute("a23");
                string value24 = reader.GetAttribute("a24");
                string value31 = reader.GetAttribute("a31");
                string value32 = reader.GetAttribute("a32");
                string value33 = reader.GetAttribute("a33");
                string value34 = reader.GetAttribute("a34");
                string value41 = reader.GetAttribute("a41");
                string value42 = reader.GetAttribute("a42");
                string value43 = reader.GetAttribute("a43");
                string value44 = reader.GetAttribute("a44");

                // Plain period-decimal text such as "0.5" stays on this culture and parses to 0.5.
                CultureInfo info = CultureInfo.InvariantCulture;
                // German parsing is chosen if any of the sixteen values contains a comma after its
                // first character. Under the invariant culture a comma is a group separator, so
                // "1,5" would parse to 15 rather than fail, and this check has to come before
                // parsing. A missing attribute makes IndexOf throw here, which sends control to
                // the catch block.
                if ((value11.IndexOf(',') > 0) ||
                    (value12.IndexOf(',') > 0) ||
                    (value13.IndexOf(',') > 0) ||
                    (value14.IndexOf(',') > 0) ||
                    (value21.IndexOf(',') > 0) ||
                    (value22.IndexOf(',') > 0) ||
                    (value23.IndexOf(',') > 0) ||
                    (value24.IndexOf(',') > 0) ||
                    (value31.IndexOf(',') > 0) ||
                    (value32.IndexOf(',') > 0) ||
                    (value33.IndexOf(',') > 0) ||
                    (value34.IndexOf(',') > 0) ||
                    (value41.IndexOf(',') > 0) ||
                    (value42.IndexOf(',') > 0) ||
                    (value43.IndexOf(',') > 0) ||
                    (value44.IndexOf(',') > 0))
                {
                    // German rules use a comma as the decimal separator and a period as a group
                    // separator. For example, "1.000,5" has its comma at index 5, so it lands here
                    // and parses to 1000.5.
                    info = CultureInfo.CreateSpecificCulture("de");
                }

                // Attributes are fetched again rather than reusing the strings above. If any parse
                // throws, fields already assigned are overwritten by the catch block's pass.
                this.A11 = float.Parse(reader.GetAttribute("a11"), info);
                this.A12 = float.Parse(reader.GetAttribute("a12"), info);
                this.A13 = float.Parse(reader.GetAttribute("a13"), info);
                this.A14 = float.Parse(reader.GetAttribute("a14"), info);
                this.A21 = float.Parse(reader.GetAttribute("a21"), info);
                this.A22 = float.Parse(reader.GetAttribute("a22"), info);
                this.A23 = float.Parse(reader.GetAttribute("a23"), info);
                this.A24 = float.Parse(reader.GetAttribute("a24"), info);
                this.A31 = float.Parse(reader.GetAttribute("a31"), info);
                this.A32 = float.Parse(reader.GetAttribute("a32"), info);
                this.A33 = float.Parse(reader.GetAttribute("a33"), info);
                this.A34 = float.Parse(reader.GetAttribute("a34"), info);
                this.A41 = float.Parse(reader.GetAttribute("a41"), info);
                this.A42 = float.Parse(reader.GetAttribute("a42"), info);
                this.A43 = float.Parse(reader.GetAttribute("a43"), info);
                this.A44 = float.Parse(reader.GetAttribute("a44"), info);
            }
            catch
            {
                // Control reaches this block on a missing attribute or a parse failure under the
                // first culture. Here a period counts as a group separator, so "1.5" reads as 15.
                // If an attribute is still absent, float.Parse receives null and throws an
                // ArgumentNullException out of ReadXml.
                CultureInfo info = CultureInfo.CreateSpecificCulture("de");
                this.A11 = float.Parse(reader.GetAttribute("a11"), info);
                this.A12 = float.Parse(reader.GetAttribute("a12"), info);
                this.A13 = float.Parse(reader.GetAttribute("a13"), info);
                this.A14 = float.Parse(reader.GetAttribute("a14"), info);
                this.A21 = float.Parse(reader.GetAttribute("a21"), info);
                this.A22 = float.Parse(reader.GetAttribute("a22"), info);
                this.A23 = float.Parse(reader.GetAttribute("a23"), info);
                this.A24 = float.Parse(reader.GetAttribute("a24"), info);
                this.A31 = float.Parse(reader.GetAttribute("a31"), info);
                this.A32 = float.Parse(reader.GetAttribute("a32"), info);
                this.A33 = float.Parse(reader.GetAttribute("a33"), info);
                this.A34 = float.Parse(reader.GetAttribute("a34"), info);
                this.A41 = float.Parse(reader.GetAttribute("a41"), info);
                this.A42 = float.Parse(reader.GetAttribute("a42"), info);
                this.A43 = float.Parse(reader.GetAttribute("a43"), info);
                this.A44 = float.Parse(reader.GetAttribute("a44"), info);
            }
        }

    }

    /// <summary>
    /// XmlSerializer writes each public field as a child element named exactly as the field, and
    /// the same names are expected when reading.
    /// </summary>
    public class MIBACAD
    {
        public string Sachnummer;
        public string ZGS;
        public string EZGS;
        public string Erzeugendes_System;
        public string Datum;
        /// <summary>
        /// DatumSpecified follows XmlSerializer's Specified pattern. While false, Datum is left out
        /// on write, and on read it is set to true when a Datum element is present. XmlIgnore stops
        /// it from becoming an element of its own, and since it starts false, Datum is omitted
        /// unless a caller sets this.
        /// </summary>
        [XmlIgnore]
        public bool DatumSpecified;
        public string Bearbeiter;
        public string Modellname;
        public SelritraType Type;
    }
}
