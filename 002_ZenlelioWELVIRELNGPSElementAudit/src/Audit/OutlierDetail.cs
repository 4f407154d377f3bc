using System.Xml.Serialization;

namespace Audit {
	/// <summary>
	/// One out of tolerance characteristic of an outlier list. <see cref="Factor"/> is its deviation
	/// relative to the tolerance: 1 at the tolerance limit.
	/// </summary>
	public class OutlierDetail {
		[XmlAttribute("OutlierName")]
		public string OutlierName {
			get;
			set;
		}

		/// <summary>
		/// The characteristic's path as text; may be empty, then only the name is known.
		/// </summary>
		[XmlAttribute("OutlierPath")]
		public string OutlierPath {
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

		[XmlAttribute("Factor")]
		public double Factor {
			get;
			set;
		}
	}
}
