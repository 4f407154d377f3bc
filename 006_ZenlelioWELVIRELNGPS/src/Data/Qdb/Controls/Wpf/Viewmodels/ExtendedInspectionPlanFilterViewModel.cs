/*
 * Wraps an inspection plan filter for a view, exposing its characteristic name and, when the plan
 * configuration defines the category attribute, an editor for a category condition. That editor
 * starts from the filter's existing category criteria or from an empty condition. On each of its
 * changes, the condition is added to or removed from the filter's CharacteristicCriterias. Any
 * change of the filter re-raises all properties, and Dispose detaches both handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class ExtendedInspectionPlanFilterViewModel : ViewModelBase<InspectionPlan.Filter.Filter>, IDisposable
    {
        /// <summary>
        /// Attribute key looked up in the plan configuration to find the category definition; if it
        /// is not defined, no category editor is created.
        /// </summary>
        private const ushort CategoryAttributeKey = 2342;

        private readonly FilterConditionViewModel _FilterConditionViewModel;

        public ExtendedInspectionPlanFilterViewModel(InspectionPlan.Filter.Filter model, AbstractInspectionPlanModel inspectionPlanModel, ISampleValueService sampleValueService) : base(model)
        {
            if (inspectionPlanModel == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanModel));
            }
            if (sampleValueService == null)
            {
                throw new ArgumentNullException(nameof(sampleValueService));
            }
            // Checked before the plan's configuration is read in CreateCategoryFilterViewModel.
            if (!inspectionPlanModel.IsConnected)
            {
                throw new ArgumentException(@"The inspection plan model must be initialized.", nameof(inspectionPlanModel));
            }

            // Null when the configuration lacks the category definition, which is the case
            // HasCategoryDefinition reports.
            _FilterConditionViewModel = CreateCategoryFilterViewModel(model.CharacteristicCriterias, inspectionPlanModel, sampleValueService);
            if (_FilterConditionViewModel != null)
            {
                _FilterConditionViewModel.Changed += CategoryFilterConditionOnChanged;
            }

            Model.Changed += ModelOnChanged;
        }

        public FilterConditionViewModel CategoryFilterConditionViewModel
        {
            get { return _FilterConditionViewModel; }
        }

        public bool HasCategoryDefinition
        {
            get { return _FilterConditionViewModel != null; }
        }

        public string Name
        {
            get { return Model.CharacteristicName; }
            set
            {
                // Writes only on a real change of the name.
                if (Equals(Model.CharacteristicName, value))
                {
                    return;
                }
                Model.CharacteristicName = value;
            }
        }

        private void CategoryFilterConditionOnChanged(object sender, EventArgs changeRaisedEventArgs)
        {
            // An empty value removes the editor's condition from the criteria by filtering it out
            // of a new array.
            if (_FilterConditionViewModel.Model.Value.IsNullOrEmpty())
            {
                Model.CharacteristicCriterias = Model.CharacteristicCriterias.Where(c => c != _FilterConditionViewModel.Model).ToArray();
            }
            else
            {
                // A non-empty value adds the condition once, because Union drops duplicates and
                // repeated edits keep a single entry; with no existing criteria the one-element
                // array is used directly.
                AttributeConditionDescription[] characteristicCriterias = { _FilterConditionViewModel.Model as AttributeConditionDescription };
                Model.CharacteristicCriterias = Model.CharacteristicCriterias != null ? Model.CharacteristicCriterias.Union(characteristicCriterias).ToArray() : characteristicCriterias;
            }
        }

        private static FilterConditionViewModel CreateCategoryFilterViewModel(AttributeConditionDescription[] characteristicCriterias, AbstractInspectionPlanModel inspectionPlanModel, ISampleValueService sampleValueService)
        {
            AbstractAttributeDefinition categoryDefinition = inspectionPlanModel.Configuration.GetDefinition(CategoryAttributeKey);
            if (categoryDefinition == null)
            {
                return null;
            }

            // Reuses a criteria with the category key, so the editor changes the filter's own
            // condition; otherwise it starts from an empty value with the default operation.
            AttributeConditionDescription conditionDescription = characteristicCriterias?.FirstOrDefault(d => d.Definition.Key == categoryDefinition.Key);
            if (conditionDescription == null)
            {
                conditionDescription = new AttributeConditionDescription(categoryDefinition, default(Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation), string.Empty);
            }

            ObservableCollection<ConditionDefinitionViewModel> categories = new ObservableCollection<ConditionDefinitionViewModel>
            {
                new AttributeConditionDefinitionViewModel(categoryDefinition, Entity.Characteristic)
            };
            // The editor offers only the category definition, applied to characteristics, and its
            // operation cannot be changed.
            return new FilterConditionViewModel(conditionDescription, inspectionPlanModel, categories, sampleValueService, null, false, true) {CanChangeOperation = false};
        }

        private void ModelOnChanged(object sender, EventArgs eventArgs)
        {
            RaisePropertyChanged(string.Empty);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Detaches the same handlers that the constructor attached.
            if (_FilterConditionViewModel != null)
            {
                _FilterConditionViewModel.Changed -= CategoryFilterConditionOnChanged;
            }
            Model.Changed -= ModelOnChanged;
        }
    }
}
