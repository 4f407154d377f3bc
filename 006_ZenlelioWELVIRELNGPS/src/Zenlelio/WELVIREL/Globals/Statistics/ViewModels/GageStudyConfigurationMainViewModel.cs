namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using System;
    using System.Windows.Data;
    using System.Windows.Input;
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
    using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// A view model for a gage study configuration.
    /// </summary>
    public class GageStudyConfigurationMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the view model for the different configuration categories.
        /// </summary>
        private readonly IGageStudyConfigurationCategoryViewModel[] _ConfigurationViewModels;
        private ICommand _SaveAndCloseCommand;
        /// <summary>
        /// Initializes a new instance of the <see cref="GageStudyConfigurationMainViewModel"/> class.
        /// </summary>
        /// <param name="inspectionPlanLookupService">The inspection plan lookup service.</param>
        /// <param name="configurationProvider">A method for getting the <see cref="GageStudyConfiguration"/> to edit.</param>
        public GageStudyConfigurationMainViewModel(IInspectionPlanLookupService inspectionPlanLookupService, Func<GageStudyConfiguration> configurationProvider)
        {
            // Both arguments are required even when the configuration provider returns null, so a
            // missing dependency fails at construction.
            if (inspectionPlanLookupService == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            }

            if (configurationProvider == null)
            {
                throw new ArgumentNullException(nameof(configurationProvider));
            }

            // The provider is called once; the returned configuration is shared by all category
            // view models and edited in place on save.
            var gageStudyConfiguration = configurationProvider();

            // With a null configuration no categories are created, ConfigurationViewModels stays
            // null and the save command is disabled.
            if (gageStudyConfiguration != null)
            {
                // Order here is the order of the pages in the view and the order in which Save is
                // called.
                _ConfigurationViewModels =
                    new IGageStudyConfigurationCategoryViewModel[]
                    {
                        new GlobalGageStudyConfigurationViewModel(gageStudyConfiguration, inspectionPlanLookupService) {Title = ResourceHelper.Get<GageStudyConfigurationMainViewModel>("common")},
                        new Type1GageStudyConfigurationViewModel(gageStudyConfiguration.Type1StudyConfiguration) {Title = ResourceHelper.Get<GageStudyConfigurationMainViewModel>("type1")},
                        new Type2GageStudyConfigurationViewModel(gageStudyConfiguration.Type2StudyConfiguration) {Title = ResourceHelper.Get<GageStudyConfigurationMainViewModel>("type2")},
                        new Type3GageStudyConfigurationViewModel(gageStudyConfiguration.Type3StudyConfiguration) {Title = ResourceHelper.Get<GageStudyConfigurationMainViewModel>("type3")}
                    };
                // The default view lets the dialog track the selected category page over the same
                // array that Save iterates.
                this.ConfigurationViewModels = CollectionViewSource.GetDefaultView(_ConfigurationViewModels);
            }
        }

        /// <summary>
        /// Gets the command to save settings for this window.
        /// </summary>
        public ICommand SaveAndCloseCommand
        {
            // Created lazily and cached so bindings always see the same command instance.
            get => _SaveAndCloseCommand ?? (_SaveAndCloseCommand = new Command(ExecuteSaveAndClose, CanSaveAndClose));
        }

        /// <summary>
        /// Gets the messenger instance.
        /// </summary>
        public IMessenger Messenger => this.MessengerInstance;

        /// <summary>
        /// Gets the settings for which the gage rr configuration should be edited.
        /// </summary>
        public System.ComponentModel.ICollectionView ConfigurationViewModels { get; }

        /// <summary>
        /// Determines if we can save and close
        /// </summary>
        /// <returns></returns>
        private bool CanSaveAndClose()
        {
            // Guards ExecuteSaveAndClose, which would otherwise iterate a null array when no
            // configuration was supplied.
            return ConfigurationViewModels != null;
        }

        /// <summary>
        /// Saves and closes
        /// </summary>
        private void ExecuteSaveAndClose()
        {
            // Every category writes its values back before the close message, so the dialog only
            // closes after all edits are applied.
            foreach (var viewModel in _ConfigurationViewModels)
            {
                viewModel.Save();
            }

            // The true argument is passed with the close request after saving.
            Messenger.Send(new CloseViewMessage(true));
        }
    }
}
