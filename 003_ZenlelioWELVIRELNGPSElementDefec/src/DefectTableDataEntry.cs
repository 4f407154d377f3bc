/*
 * Table row entry for one defect of a measurement. Its equality combines the data names (compared
 * as a set, or the entry name when no data names exist), the defect index and the identity of the
 * defect object, and the hash is built to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element.Table;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect {
	public class DefectTableDataEntry : TableDataEntry {
		public DefectTableDataEntry(IEnumerable<DataName> dataNames, string name, Guid measurementUuid, DefectItem defect, int defectIndex)
			: base(dataNames, name, new[] { measurementUuid }) {
			Defect = defect;
			DefectIndex = defectIndex;
		}

		public DefectItem Defect { get; }

		public int DefectIndex { get; }

		public override bool Equals(object obj) {
			bool isEqual = false;
			if (obj is DefectTableDataEntry other) {
				// For example, names [A,B] and [B,A] match, and so do [A,A,B] and [A,B,B], because
				// the lengths are equal and the sets are equal. The single-name case skips
				// building a set.
				isEqual = DataNames == null
							  ? (object.Equals(Name, other.Name))
							  : (other.DataNames != null && DataNames.Length == other.DataNames.Length
									&& (DataNames.Length == 1 && DataNames[0].Equals(other.DataNames[0]) || new HashSet<DataName>(DataNames).SetEquals(other.DataNames)));
				isEqual &= object.Equals(DefectIndex, other.DefectIndex);
				// Defects are compared by reference, so two equal-looking DefectItem instances
				// still make the entries unequal.
				isEqual &= ReferenceEquals(Defect, other.Defect);
			}
			return isEqual;
		}

		public override int GetHashCode() {
			int hash = 0;
			if (DataNames == null) {
				// Only the name feeds the hash here, which stays consistent with Equals because
				// equal entries without data names share a name.
				hash = Name?.GetHashCode() ?? 1;
			} else {
				// Each distinct name feeds the hash once, which keeps it consistent with the
				// order-insensitive set equality since XOR is order-independent.
				foreach (DataName dataName in DataNames.Distinct()) {
					hash ^= dataName.GetHashCode();
				}

				hash ^= DefectIndex.GetHashCode();
				hash ^= Defect.GetHashCode();
			}
			return hash;
		}
	}
}
