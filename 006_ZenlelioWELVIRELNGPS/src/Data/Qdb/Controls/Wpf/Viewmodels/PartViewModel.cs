using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// A view model for a single part
	/// </summary>
	public class PartViewModel : AttributeValueProviderViewModelBase<IInspectionPlanEntity>
	{
		private readonly DateTime? _Time;

		/// <inheritdoc />
		public PartViewModel(IInspectionPlanEntity model, AbstractInspectionPlanModel inspectionPlan, DateTime? time = default, bool isReadOnly = false)
			: base(model, inspectionPlan)
		{
			_Time = time;

			// The root has no name of its own, so name and path both show a localized placeholder.
			if (model.Path.IsRoot)
			{
				Name = PathString = "<< " + ResourceHelper.Get<DataProvider>("RootPart") + " >>";
			}
			else
			{
				Name = Model.Path.Name;
				PathString = Model.Path.ToString();
			}

			IsReadOnly = isReadOnly;

			Refresh();
		}

		/// <summary>
		/// Gets the writable inspection plan or null if the iPlan is read-only.
		/// </summary>
		/// <value>The inspection plan.</value>
		private WritableInspectionPlanModel WritableInspectionPlan => InspectionPlanModel as WritableInspectionPlanModel;

		/// <inheritdoc />
		public override bool IsReadOnly { get; }

		/// <summary>
		/// Gets the id for this part
		/// </summary>
		/// <value>The id.</value>
		public Guid Uuid
		{
			get { return Model.Uuid; }
		}

		/// <inheritdoc />
		public override Entity Type => Entity.Part;

		/// <inheritdoc />
		public override string Name { get; }

		/// <summary>
		/// Gets the path string.
		/// </summary>
		/// <value>The path string.</value>
		public string PathString { get; }

		/// <summary>
		/// Gets the path.
		/// </summary>
		/// <value>The path.</value>
		public PathInformation Path
		{
			get { return Model.Path; }
		}

		/// <summary>
		/// Gets the last modification date
		/// </summary>
		public DateTime LastModified
		{
			get { return Model.Timestamp; }
		}

		/// <inheritdoc />
		protected override Attribute GetAttributeValue(ushort key)
		{
			// With history enabled the entity is looked up as of the given time, or now when none
			// was given; the lookup may return null, which gives a null value.
			var inspectionPlanEntity = InspectionPlanModel.UseHistory ? InspectionPlanModel[Model.Uuid, _Time ?? DateTime.Now] : Model;
			object value = inspectionPlanEntity?[key];
			return Zenlelio.WELVIREL.PiWeb.InspectionPlan.AttributeConverter.Convert(value, key);
		}

		/// <inheritdoc />
		protected override void OnAttributeValueChanged(AttributeValueViewModel attribute)
		{
			object value = attribute.Value;
			// On a read-only plan the write is skipped, so the sync state always ends as
			// NotChanged.
			WritableInspectionPlan?.SetAttributeValue(Model, attribute.Key, value);
			// The sync state comes from the plan's change tracking, so reverting a value to its
			// stored state clears Modified.
			attribute.SyncState = WritableInspectionPlan?.IsChanged(Model.Path, attribute.Key) == true ? DataChange.Modified : DataChange.NotChanged;

			base.OnAttributeValueChanged(attribute);
		}
	}
}
