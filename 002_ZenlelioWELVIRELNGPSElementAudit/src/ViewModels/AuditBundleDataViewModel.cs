/*
 * Wraps an audit bundle data model for display, replacing each Environment.NewLine sequence in the
 * model's name with a space so the name shows on one line.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditBundleDataViewModel : ViewModelBase<AuditBundleData>
    {
        public AuditBundleDataViewModel(AuditBundleData model) : base(model)
        {
        }
        public string DisplayName
        {
            get { return Model.Name.Replace(Environment.NewLine, " "); }
        }
    }
}
