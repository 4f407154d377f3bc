/*
 * Data tag with get-only members that pairs a display text and an arbitrary payload with a
 * category color, description, icon, top-level flag and the lookup service passed in.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class DataTag : IDataTag
	{
		#region Constructors

		public DataTag(IInspectionPlanLookupService inspectionPlanLookupService, string text, object tag, Color? categoryColor, string descriptionText = "", bool isTopLevelDataTag = true, ImageSource icon = null)
		{
			InspectionPlanLookupService = inspectionPlanLookupService;
			Text = text;
			// A null color becomes Colors.Black.
			CategoryColor = categoryColor.GetValueOrDefault(Colors.Black);
			IsTopLevelDataTag = isTopLevelDataTag;
			// Defaults to an empty string, not null, when the caller omits it.
			DescriptionText = descriptionText;
			Icon = icon;
			Tag = tag;
		}

		#endregion Constructors

		public object Tag { get; }
		public string Text { get; }
		public virtual string DescriptionText { get; }
		public bool IsTopLevelDataTag { get; }
		public virtual ImageSource Icon { get; }
		public virtual Color CategoryColor { get; }
		public IInspectionPlanLookupService InspectionPlanLookupService { get; }

		/// <summary>
		/// Virtual; this base version always reports no parent, whatever IsTopLevelDataTag holds.
		/// </summary>
		public virtual IDataTag GetParentTopLevelDataTag()
		{
			return null;
		}
	}
}
