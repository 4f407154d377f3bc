/*
 * Edits the nominal measurement points of one audit function as a list of rows. The constructor
 * copies the function's point list with XmlClone, or starts from an empty list when the function
 * has none. It wraps each point in a row view model and exposes the rows through a
 * ListCollectionView. Through the IListCollectionViewModel members this class provides new rows
 * and decides which may be added or removed. GetAuditNominalMeasPoints returns the edited points
 * for the caller to use.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
	public class AuditNominalMeasurementPointsViewModel : ViewModelBase<AuditFunction>, IListCollectionViewModel<AuditNominalMeasurementPointViewModel>
	{
		private bool _EditAllFunctions;

		public AuditNominalMeasurementPointsViewModel(AuditFunction func, string buildPhase) : base(func)
		{
			this.BuildPhase = buildPhase;
			this.EditAllFunctions = false;
			// The title is the localized form title, then " - " and the function name, e.g. "… -
			// F1" for a function named F1.
			this.Title = ResourceHelper.Get<AuditNominalMeasurementPointsViewModel>("$this.Text") + " - " + func.Name;
			this.NominalMeasurementPoints = (this.Model.NominalMeasPoints != null ? this.Model.NominalMeasPoints.XmlClone() : new List<AuditNominalMeasPoint>())
				.Select(o => new AuditNominalMeasurementPointViewModel(o)).ToObservable();

			// Passes itself as the IListCollectionViewModel that supplies the row-adding and
			// row-removing members below.
			this.NominalMeasurementPointsView = new ListCollectionView<AuditNominalMeasurementPointViewModel>(this.NominalMeasurementPoints, this);
		}

		public ListCollectionView<AuditNominalMeasurementPointViewModel> NominalMeasurementPointsView { get; }

		public ObservableCollection<AuditNominalMeasurementPointViewModel> NominalMeasurementPoints
		{
			get;
		}

		public IMessenger Messenger => this.MessengerInstance;

		public string BuildPhase { get; }

		public string Title { get; }

		public bool EditAllFunctions
		{
			get
			{
				return this._EditAllFunctions;
			}

			set
			{
				this.Set(ref this._EditAllFunctions, value);
			}
		}

		/// <summary>
		/// Drops points whose name is null or empty and keeps one point per name; e.g. names A, "",
		/// A, B give A, B. A name made only of spaces passes this filter.
		/// </summary>
		public List<AuditNominalMeasPoint> GetAuditNominalMeasPoints()
		{
			return this.NominalMeasurementPoints.Select(p => p.Model).Where(p => !string.IsNullOrEmpty(p.Name)).Distinct(r => r.Name).ToList();
		}

		public AuditNominalMeasurementPointViewModel GenerateItem()
		{
			return new AuditNominalMeasurementPointViewModel();
		}

		/// <summary>
		/// A new row may be added only once its name has a character other than white space.
		/// </summary>
		public bool CanAddItem(AuditNominalMeasurementPointViewModel item)
		{
			return !string.IsNullOrWhiteSpace(item.Name);
		}

		public void OnItemAdded(AuditNominalMeasurementPointViewModel item, int index)
		{
		}

		/// <summary>
		/// Any row may be removed; nothing else is checked.
		/// </summary>
		public bool CanRemoveItem(AuditNominalMeasurementPointViewModel item)
		{
			return true;
		}

		public void OnItemRemoved(AuditNominalMeasurementPointViewModel item, int index)
		{
		}
	}
}
