/*
 * Edits a report's attributes through bindable properties and produces the edited result on save.
 * The constructor copies each attribute from the model into private fields, and each edit changes
 * only those fields. The Value getter rebuilds a ReportAttributes from a clone of the model's
 * attributes, with the fields written over it. Display name and description are held twice: as raw
 * text that may contain a system-variable expression, and as its evaluated form for display.
 * Saving compares Value with the model, stores it only if they differ, and sends a close message
 * either way.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class ReportPropertiesViewModel : PiWeb.UI.Mvvm.ViewModelBase<Report>
    {
        /// <summary>
        /// Each Variable* field holds the raw text that is stored back into the attributes; the
        /// matching non-prefixed field holds only its evaluated form for display.
        /// </summary>
        private string _DisplayName, _VariableDisplayName, _Description, _VariableDescriptionName;
        private bool _FullScreenMode, _DisableMeasurementSelection, _HideDataProvider;
        private bool _IsAutoUpdateAllPages, _IsEditable;
        private int? _AutoUpdateInterval;
        private bool _AutoPageChange;
        private bool _HideMeasurementSelection;

        private static readonly ReportAttributesSystemVars ReportAttributesSystemVars = new ReportAttributesSystemVars();
        /// <summary>
        /// Built once and shared by all instances: the standard system variables combined with the
        /// report-attribute variables, which EvaluateVariableName resolves expressions against.
        /// </summary>
        private static readonly ISystemVarCollection Variables = new CompoundSystemVarCollection(
            SystemVarCollectionHelper.CreateStandardCollection(),
            ReportAttributesSystemVars);

        public ReportPropertiesViewModel(Report model, IMessenger messenger = null)
            : base(model, messenger)
        {
            var attributes = model.Attributes;

            AdditionalInformation = new ObservableCollection<AdditionalInformationViewModel>();
            // With null attributes every field keeps its default and AdditionalInformation stays
            // empty.
            if (attributes != null)
            {
                _VariableDisplayName = attributes.DisplayName;
                // Evaluation runs once here; after construction only the Variable* setters
                // re-evaluate.
                _DisplayName = EvaluateVariableName(_VariableDisplayName);

                _VariableDescriptionName = attributes.Description;
                _Description = EvaluateVariableName(_VariableDescriptionName);

                _FullScreenMode = attributes.StartInFullScreenMode;

                _DisableMeasurementSelection = attributes.DisableMeasurementSelection;
                _HideDataProvider = attributes.HideDataProviderControlByDefault;

                _HideMeasurementSelection = attributes.HideMeasurementSelection;

                _IsAutoUpdateAllPages = attributes.IsAutoUpdateAllPages;

                _AutoUpdateInterval = attributes.AutoUpdateInterval;

                _AutoPageChange = attributes.AutoPageChange;

                // Each key/value pair becomes an editable row, and Value reads the rows back
                // rather than the original dictionary.
                foreach (var item in attributes.AdditionalInformation)
                {
                    var info = new AdditionalInformation(item.Key, item.Value);
                    AdditionalInformation.Add(new AdditionalInformationViewModel(info));
                }
            }
        }

        public ICommand RevertChangesCommand => new RelayCommand(ExecuteRevertChanges);
        public ICommand SaveChangesCommand => new RelayCommand(ExecuteSaveChanges);

        /// <summary>
        /// Returns a complete ReportAttributes object, regardless, whether it was initially null
        /// The editor properties are also populated from here, so other models can simply use this object
        /// to show some informations.
        /// </summary>
        public ReportAttributes Value
        {
            get
            {
                // A fresh object is used when the model has none, so callers get a complete set
                // either way; cloning otherwise keeps attributes this view does not edit, such as
                // creator and dates.
                ReportAttributes attributes = new ReportAttributes();
                if (Model.Attributes != null)
                    attributes = Model.Attributes.Clone();

                // The raw expression text is stored, not the evaluated DisplayName, so an edit
                // made only through DisplayName does not reach the result.
                attributes.DisplayName = _VariableDisplayName;
                attributes.Description = _VariableDescriptionName;

                attributes.StartInFullScreenMode = _FullScreenMode;

                attributes.DisableMeasurementSelection = _DisableMeasurementSelection;
                attributes.HideDataProviderControlByDefault = _HideDataProvider;

                attributes.HideMeasurementSelection = _HideMeasurementSelection;

                attributes.IsAutoUpdateAllPages = _IsAutoUpdateAllPages;

                attributes.AutoUpdateInterval = _AutoUpdateInterval;

                attributes.AutoPageChange = _AutoPageChange;

                // Rebuilt from the rows in order; a repeated name keeps its first comment, so rows
                // ("Line","A") and ("Line","B") yield only Line = A.
                attributes.AdditionalInformation.Clear();
                foreach (var info in AdditionalInformation)
                    if (!attributes.AdditionalInformation.ContainsKey(info.Name))
                        attributes.AdditionalInformation.Add(info.Name, info.Comment);

                return attributes;
            }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set { Set(ref _DisplayName, value); }
        }

        public string VariableDisplayName
        {
            get { return _VariableDisplayName; }
            set
            {
                // Null is ignored, so a cleared binding cannot erase the stored text; setting the
                // raw text also refreshes the evaluated DisplayName, which raises its own change
                // notification.
                if (value == null || value == _VariableDisplayName) return;
                _VariableDisplayName = value;
                DisplayName = EvaluateVariableName(_VariableDisplayName);
                RaisePropertyChanged("VariableDisplayName");
            }
        }

        /// <summary>
        /// Prepends the formatted size to the localized orientation word, giving "&lt;size&gt;,
        /// Landscape" or "&lt;size&gt;, Portrait".
        /// </summary>
        public string PaperSize => (Model.Landscape ? ResourceHelper.Get<Report>("Landscape") : ResourceHelper.Get<Report>("Portrait"))
            .Insert(0, Model.PaperSize.ToString(Zenlelio.WELVIREL.Globals.UnitValue.DecimalPlaces) + ", ");

        public string Description
        {
            get { return _Description; }
            set { Set(ref _Description, value); }
        }

        public string VariableDescriptionName
        {
            get { return _VariableDescriptionName; }
            set
            {
                if (value == null || value == _VariableDescriptionName) return;
                _VariableDescriptionName = value;
                Description = EvaluateVariableName(_VariableDescriptionName);
                RaisePropertyChanged("VariableDescriptionName");
            }
        }

        public string Creator => Model.Attributes.Creator;

        public string LastModifier => Model.Attributes.LastModifiedBy;

        public string CreationDate
        {
            get
            {
                // The stored time is converted to local time and formatted in the current
                // culture's default format; LastModificationDate works the same way.
                var dt = Model.Attributes.Created;
                dt = dt.ToLocalTime();
                return dt.ToString();
            }
        }

        public string LastModificationDate
        {
            get
            {
                var dt = Model.Attributes.LastModified;
                dt = dt.ToLocalTime();
                return dt.ToString();
            }
        }

        /// <summary>
        /// With a null Version the result is just "PiWeb ", because concatenating null adds
        /// nothing.
        /// </summary>
        public string Version => "PiWeb " + Model.Version?.ToString();

        public ObservableCollection<AdditionalInformationViewModel> AdditionalInformation { get; }

        public bool FullScreenMode
        {
            get { return _FullScreenMode; }
            set { Set(ref _FullScreenMode, value); }
        }

        public bool HideDataProvider
        {
            get { return _HideDataProvider; }
            set { Set(ref _HideDataProvider, value); }
        }

        public bool HideMeasurementSelection
        {
            get { return _HideMeasurementSelection; }
            set { Set(ref _HideMeasurementSelection, value); }
        }

        public bool DisableMeasurementSelection
        {
            get { return _DisableMeasurementSelection; }
            set { Set(ref _DisableMeasurementSelection, value); }
        }

        public bool IsAutoUpdateAllPages
        {
            get { return _IsAutoUpdateAllPages; }
            set { Set(ref _IsAutoUpdateAllPages, value); }
        }

        public int? AutoUpdateInterval
        {
            get { return _AutoUpdateInterval; }
            set { Set(ref _AutoUpdateInterval, value); }
        }

        public bool AutoPageChange
        {
            get { return _AutoPageChange; }
            set { Set(ref _AutoPageChange, value); }
        }

        public bool IsEditable
        {
            get { return _IsEditable; }
            set { Set(ref _IsEditable, value); }
        }

        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Parses and evaluates the text as a system expression, using user data built from the
        /// model's current attributes rather than from the edited fields. When evaluation yields
        /// null or throws any exception, the text is returned unchanged, so plain text without
        /// variables displays as itself.
        /// </summary>
        private string EvaluateVariableName(string name)
        {
            try
            {
                object value;
                Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar systemVar;
                value = SystemExpressionEngine.ThreadInstance.ParseAndEval(Variables,
                    new SystemVariables.PiWebSystemVarUserData(Model.Attributes), name, out systemVar);

                return value != null ? Convert.ToString(value) : name;
            }
            catch (Exception)
            {
                return name;
            }
        }
        private void ExecuteSaveChanges()
        {
            // Value is rebuilt on every access, here once for the comparison and again for the
            // assignment; the model is replaced only when the comparison reports a difference.
            bool hasChanges = !Value.Equals(Model.Attributes);
            if (hasChanges)
                Model.Attributes = Value;

            // The close message carries whether the model was changed.
            Messenger.Send(new CloseViewMessage(hasChanges));
        }
        private void ExecuteRevertChanges()
        {
            // Edits live only in this view model's fields, so reverting just closes the view and
            // reports no change.
            Messenger.Send(new CloseViewMessage(false));
        }
    }
}
