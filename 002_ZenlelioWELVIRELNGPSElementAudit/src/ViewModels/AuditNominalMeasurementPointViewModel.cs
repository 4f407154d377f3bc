/*
 * Wraps an AuditNominalMeasPoint so its Name and Count can be bound and edited. Both setters write
 * straight through to the model, and they raise a property change only when the value actually
 * differs.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
	public class AuditNominalMeasurementPointViewModel : ViewModelBase<AuditNominalMeasPoint>
	{
		public AuditNominalMeasurementPointViewModel(AuditNominalMeasPoint model) : base(model)
		{
		}

		/// <summary>
		/// Builds a fresh, empty model, which GenerateItem relies on for new rows.
		/// </summary>
		public AuditNominalMeasurementPointViewModel() : base(new AuditNominalMeasPoint())
		{
		}

		public string Name
		{
			get
			{
				return this.Model.Name;
			}

			set
			{
				if (this.Model.Name != value)
				{
					this.Model.Name = value;

					this.RaisePropertyChanged(nameof(Name));
				}
			}
		}

		public int? Count
		{
			get
			{
				return this.Model.Count;
			}

			set
			{
				// Works for null too: going from null to 5 or from 5 to null counts as a change,
				// while null to null does not.
				if (this.Model.Count != value)
				{
					this.Model.Count = value;

					this.RaisePropertyChanged(nameof(Count));
				}
			}
		}
	}
}
