using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Audit {
	/// <summary>
	/// The contents of the raw data file Outliers.xml that the audit measurement carries: the
	/// characteristics of its source measurements that were out of tolerance or missing, and the
	/// deviation sums per audit function. Audit functions are compared without regard to case; an
	/// empty function list restricts nothing.
	/// </summary>
	[XmlRoot("OutlierList")]
	public class OutlierList {
		public OutlierList() {
			SrcMeasurements = new List<Guid>();
			OutlierDetails = new List<OutlierDetail>();
			MissingDetails = new List<CharacteristicDetail>();
			AverageDeviationFactors = new List<AverageDeviationFactor>();
		}

		/// <summary>
		/// The file version as written, e.g. "1.0". Lists without one have no <see cref="Version"/>.
		/// </summary>
		[XmlAttribute("Version")]
		public string VersionString {
			get;
			set;
		}

		[XmlIgnore]
		public Version Version => System.Version.TryParse(VersionString, out var version) ? version : null;

		/// <summary>
		/// The UUIDs of the measurements the audit measurement was made from.
		/// </summary>
		[XmlArray("SrcMeasurements")]
		[XmlArrayItem("Uuid")]
		public List<Guid> SrcMeasurements {
			get;
			set;
		}

		[XmlArray("OutlierDetails")]
		[XmlArrayItem("OutlierDetail")]
		public List<OutlierDetail> OutlierDetails {
			get;
			set;
		}

		[XmlArray("MissingDetails")]
		[XmlArrayItem("CharacteristicDetail")]
		public List<CharacteristicDetail> MissingDetails {
			get;
			set;
		}

		[XmlArray("AverageDeviationFactors")]
		[XmlArrayItem("AverageDeviationFactor")]
		public List<AverageDeviationFactor> AverageDeviationFactors {
			get;
			set;
		}

		/// <summary>
		/// The details of the given audit functions whose relative deviation lies beyond
		/// <paramref name="outlierFactor"/> times the tolerance.
		/// </summary>
		public IEnumerable<OutlierDetail> GetOutliers(double outlierFactor, string[] auditFunctions) {
			return GetOutlierDetails(auditFunctions).Where(detail => detail.Factor > outlierFactor);
		}

		public int CountOutliers(double outlierFactor, string[] auditFunctions) {
			return GetOutliers(outlierFactor, auditFunctions).Count();
		}

		/// <summary>
		/// Sums how far the out of tolerance points of the given audit functions lie beyond their
		/// tolerance, relative to it: a point at 1.5 times the tolerance adds 0.5.
		/// </summary>
		public double CalculateRelativeOutlierFactor(string[] auditFunctions) {
			return GetOutlierDetails(auditFunctions).Where(detail => detail.Factor > 1).Sum(detail => detail.Factor - 1);
		}

		/// <summary>
		/// Sums the squared relative deviations of all measured points of the given audit
		/// functions.
		/// </summary>
		public double CalculateAverageDeviationFactor(string[] auditFunctions) {
			return (AverageDeviationFactors ?? new List<AverageDeviationFactor>())
				.Where(factor => IsOf(factor.AuditFunction, auditFunctions))
				.Sum(factor => factor.Value);
		}

		private IEnumerable<OutlierDetail> GetOutlierDetails(string[] auditFunctions) {
			return (OutlierDetails ?? new List<OutlierDetail>()).Where(detail => detail != null && IsOf(detail.AuditFunction, auditFunctions));
		}

		private static bool IsOf(string auditFunction, string[] auditFunctions) {
			return auditFunctions == null || auditFunctions.Length == 0 || auditFunctions.Contains(auditFunction, StringComparer.OrdinalIgnoreCase);
		}
	}
}
