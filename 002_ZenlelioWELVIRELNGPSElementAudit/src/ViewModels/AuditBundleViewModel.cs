/*
 * Wraps one audit bundle model so its name and date span can be edited through bindings. Each
 * setter writes the model only when the value differs and then raises PropertyChanged. ToString
 * returns the name for display.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditBundleViewModel : ViewModelBase<AuditBundle>
    {
        public AuditBundleViewModel(AuditBundle bundle) : base(bundle)
        {
        }

        public string Name
        {
            get { return Model.Name; }
            set
            {
                // The comparison is ordinal and case-sensitive, so renaming Bundle1 to bundle1 is
                // written and notified.
                if (string.Equals(value, Model.Name))
                {
                    return;
                }

                Model.Name = value;
                RaisePropertyChanged();
            }
        }

        public DateTime StartDate
        {
            get { return Model.StartTime; }
            set
            {
                if (Equals(value, Model.StartTime))
                {
                    return;
                }

                Model.StartTime = value;
                RaisePropertyChanged();
            }
        }

        public DateTime EndDate
        {
            get { return Model.EndTime; }
            set
            {
                if (Equals(value, Model.EndTime))
                {
                    return;
                }

                Model.EndTime = value;
                RaisePropertyChanged();
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
