/*
 * Holds a named nominal measuring-point count that is serialized to XML as Name and Count
 * elements. The comparer orders these by name and places nulls last.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
	public class AuditNominalMeasPoint {
		public AuditNominalMeasPoint() {
		}

		public AuditNominalMeasPoint(string name, int? count) {
			Name = name;
			Count = count;
		}

		[XmlElement("Name")]
		public string Name {
			get;
			set;
		}

		[XmlElement("Count")]
		public int? Count {
			get;
			set;
		}
	}

	public class AuditNominalMeasPointComparer : IComparer<AuditNominalMeasPoint> {
		public int Compare(AuditNominalMeasPoint x, AuditNominalMeasPoint y) {
			if (x != null && y != null) {
				// Ordinal comparison is case-sensitive and follows character codes.
				return string.CompareOrdinal(x.Name, y.Name);
			}

			if (x != null) {
				return -1;
			}

			// Two nulls compare equal; a null sorts after a non-null.
			return y == null ? 0 : 1;
		}
	}
}
