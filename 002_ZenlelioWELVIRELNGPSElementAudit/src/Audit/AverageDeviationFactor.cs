using System.Xml.Serialization;

namespace Audit {
	/// <summary>
	/// The sum of the squared relative deviations of all measured points of one audit function;
	/// written by outlier lists of version 1.0 and later.
	/// </summary>
	public class AverageDeviationFactor {
		[XmlAttribute("AuditFunction")]
		public string AuditFunction {
			get;
			set;
		}

		[XmlAttribute("Value")]
		public double Value {
			get;
			set;
		}
	}
}
