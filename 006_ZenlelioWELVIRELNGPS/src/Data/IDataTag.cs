/*
 * Data that can be dragged or bound: a tag object with text, description, icon and category color.
 * It can be a top-level tag or lead up to its top-level parent.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;

namespace Zenlelio.WELVIREL.NGPS.Data {
	public interface IDataTag {
		object Tag { get; }

		string Text { get; }

		string DescriptionText { get; }

		bool IsTopLevelDataTag { get; }

		ImageSource Icon { get; }

		System.Windows.Media.Color CategoryColor { get; }

		IInspectionPlanLookupService InspectionPlanLookupService { get; }

		IDataTag GetParentTopLevelDataTag();
	}
}
