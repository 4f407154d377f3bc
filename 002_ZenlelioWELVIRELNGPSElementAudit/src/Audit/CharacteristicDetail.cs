using System.Xml.Serialization;

namespace Audit {
	/// <summary>
	/// One characteristic of an outlier list that has no value (a missing point).
	/// </summary>
	public class CharacteristicDetail {
		[XmlAttribute("Name")]
		public string Name {
			get;
			set;
		}

		[XmlAttribute("Path")]
		public string Path {
			get;
			set;
		}

		[XmlAttribute("DisplayPath")]
		public string DisplayPath {
			get;
			set;
		}

		[XmlAttribute("AuditFunction")]
		public string AuditFunction {
			get;
			set;
		}
	}
}
