/*
 * Repairs data bindings at three scopes: a whole report, one page, or one element. Report.Read
 * calls the report overload after loading.
 */
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface IDataBindingRepairer {
		void Repair(Report report);

		void Repair(Page page);

		void Repair(Element.Element element);
	}
}
