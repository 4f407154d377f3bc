/*
 * Describes one condition that a search can be built from. The name and entity are fixed at
 * construction. Subclasses state whether the value is alphanumeric, a catalogue attribute or a
 * date, and give the search key and definition type. CreateConditionDescription turns the
 * definition into a ConditionDescription.
 */
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public abstract class ConditionDefinitionViewModel : ViewModelBase
    {
        protected ConditionDefinitionViewModel(string name, Entity entity)
        {
            Name = name;
            Entity = entity;
        }

        public string Name { get; }

        public Entity Entity { get; }

        public abstract bool IsAlphaNumeric { get; }

        public abstract bool IsCatalogueAttribute { get; }

        public abstract bool IsDate { get; }

        public abstract string SearchKey { get; }

        public abstract ConditionDefinitionType Type { get; }

        public abstract ConditionDescription CreateConditionDescription();

    }
}
