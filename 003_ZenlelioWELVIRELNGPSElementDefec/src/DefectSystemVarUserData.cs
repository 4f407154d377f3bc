/*
 * Binds a defect and its element to system variables by lazily building one provider definition
 * and reusing it on later calls.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect {
	public class DefectSystemVarUserData : PiWebSystemVarUserData {
		private SystemVarDataProviderDefinition _ProviderDefinition;

		public DefectSystemVarUserData(DefectItem defect, Element element)
			: base(element) {
			Defect = defect;
		}

		public DefectItem Defect { get; }

		public override SystemVarDataProviderDefinition GetSystemVarDataProvider() {
			// Without an element no definition is built and nothing is cached, so a later call
			// builds one again.
			if (Element == null) {
				return null;
			}
			return _ProviderDefinition ?? (_ProviderDefinition
				= new DefectSystemVarDataProvider.DefectSystemVarDataProviderDefinition(Element, Defect));
		}
	}
}
