/*
 * Wraps an inspection plan entity comparer for display and works out its icon, display name and
 * enabled state once, at construction. One constructor takes a connected inspection plan service
 * and the other an abstract inspection plan model. In the by-configured-characteristic mode, both
 * look up the attribute stored under ProductiveCharacteristicKey. If that attribute is configured,
 * they name the comparer after it; if not, they disable the comparer. The three values are
 * read-only afterwards.
 */
using System;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class InspectionPlanEntityComparerViewModel : ViewModelBase<InspectionPlanEntityComparer>
	{
		private const ushort ProductiveCharacteristicKey = 2001;

		private readonly BitmapSource _Icon;
		private readonly string _Name;
		/// <summary>
		/// Starts as true, and only the by-configured-characteristic branch of either constructor
		/// can clear it.
		/// </summary>
		private readonly bool _IsEnabled = true;

		public InspectionPlanEntityComparerViewModel(InspectionPlanEntityComparer model, IInspectionPlanService inspectionPlanService) : base(model)
		{
			// The service must be connected here, because the name lookups below read its
			// configuration.
			if (inspectionPlanService == null || !inspectionPlanService.IsConnected)
				throw new ArgumentException("The inspection plan model must be initialized", nameof(inspectionPlanService));

			_Icon = ImageHelper.ConvertImage(model.GetIcon(), true);
			_Name = model.GetName(inspectionPlanService);

			if (model.Mode == CompareMode.ByConfiguredCharacteristic)
			{
				if (inspectionPlanService.Configuration.IsCharacteristicKey(ProductiveCharacteristicKey))
					_Name = model.GetName(inspectionPlanService, attributeName: inspectionPlanService.Configuration.GetName(ProductiveCharacteristicKey));
				else
					_IsEnabled = false;
			}
		}

		/// <summary>
		/// Unlike the service constructor, this one does not reject a disconnected plan.
		/// </summary>
		public InspectionPlanEntityComparerViewModel(InspectionPlanEntityComparer model, AbstractInspectionPlanModel inspectionPlan) : base(model)
		{
			_Icon = ImageHelper.ConvertImage(model.GetIcon(), true);
			_Name = model.GetName();

			if (model.Mode == CompareMode.ByConfiguredCharacteristic)
			{
				// A disconnected plan, or a configuration without the key, leaves the plain name
				// from GetName() in place and disables the comparer.
				if (inspectionPlan.IsConnected && inspectionPlan.Configuration.IsCharacteristicKey(ProductiveCharacteristicKey))
					_Name = model.GetName(characteristicName: inspectionPlan.Configuration.GetName(ProductiveCharacteristicKey));
				else
					_IsEnabled = false;
			}
		}

		public BitmapSource Icon => _Icon;
		public bool IsEnabled => _IsEnabled;
		public string Name => _Name;
	}
}
