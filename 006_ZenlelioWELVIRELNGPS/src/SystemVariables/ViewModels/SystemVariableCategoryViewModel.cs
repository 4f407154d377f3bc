/*
 * View model for a named category whose only changeable state is whether it is expanded, and it
 * starts collapsed.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
    public class SystemVariableCategoryViewModel : ViewModelBase
    {
        public SystemVariableCategoryViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        private bool _IsExpanded = false;

        public bool IsExpanded
        {
            get => _IsExpanded;
            set => Set(ref _IsExpanded, value);
        }

    }
}
