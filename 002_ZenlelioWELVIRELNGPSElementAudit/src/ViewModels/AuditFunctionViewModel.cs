/*
 * Wraps one audit function model for grid editing. Each setter compares with the model value,
 * writes only on a difference and raises PropertyChanged for bindings and any attached change
 * tracker. Strings are compared ordinally, so a change only in letter case is written, while
 * setting the same text again is not. ToString returns Name, so the function shows by name
 * wherever it is converted to text.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditFunctionViewModel : ViewModelBase<AuditFunction>
    {
        public AuditFunctionViewModel(AuditFunction auditFunction) : base(auditFunction)
        {
        }
        #region properties

        public string Name
        {
            get { return Model.Name; }
            set
            {
                if (string.Equals(value, Model.Name))
                {
                    return;
                }

                Model.Name = value;
                RaisePropertyChanged();
            }
        }

        public string Group
        {
            get { return Model.Group; }
            set
            {
                if (string.Equals(value, Model.Group))
                {
                    return;
                }

                Model.Group = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Boxed doubles are compared with Equals, which treats NaN as equal to NaN, so assigning
        /// NaN over NaN is skipped.
        /// </summary>
        public double Weight
        {
            get { return Model.Weight; }
            set
            {
                if (Equals(value, Model.Weight))
                {
                    return;
                }

                Model.Weight = value;
                RaisePropertyChanged();
            }
        }

        public string Comment
        {
            get { return Model.Comment; }
            set
            {
                if (string.Equals(value, Model.Comment))
                {
                    return;
                }

                Model.Comment = value;
                RaisePropertyChanged();
            }
        }

        public string NominalMeasPointsEditString
        {
            get { return Model.NominalMeasPointsEditString; }
            set
            {
                if (string.Equals(value, Model.NominalMeasPointsEditString))
                {
                    return;
                }

                Model.NominalMeasPointsEditString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The list is compared element by element with SequenceEqual, so an equal list leaves the
        /// model's existing instance in place. A null value makes SequenceEqual throw before the
        /// model is touched. Assigning also notifies NominalMeasPointsEditString, so its binding
        /// re-reads that text from the model.
        /// </summary>
        public List<AuditNominalMeasPoint> NominalMeasPoints
        {
            get { return Model.NominalMeasPoints; }
            set
            {
                if (value.SequenceEqual(Model.NominalMeasPoints))
                {
                    return;
                }

                Model.NominalMeasPoints = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NominalMeasPointsEditString);
            }
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
