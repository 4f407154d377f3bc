using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// viewmodel for field condition definitions
    /// </summary>
    public class FieldConditionDefinitionViewModel : ConditionDefinitionViewModel
    {
        /// <summary>
        /// definition to create the viewmodel for
        /// </summary>
        public FieldDefinition Definition { get; }

        /// <inheritdoc />
        public override bool IsAlphaNumeric
        {
            // Alphanumeric and date are read from the field type; a field is never treated as a
            // catalogue attribute.
            get { return Definition.FieldType == FieldType.AlphaNumeric; }
        }

        /// <inheritdoc />
        public override bool IsCatalogueAttribute
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override bool IsDate
        {
            get { return Definition.FieldType == FieldType.DateTime; }
        }

        /// <inheritdoc />
        public override string SearchKey
        {
            // Fields are searched by their field name.
            get { return Definition.FieldName; }
        }

        /// <inheritdoc />
        public override ConditionDefinitionType Type
        {
            get { return ConditionDefinitionType.Field; }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="definition">The definition for the field</param>
        /// <param name="entity">Entity for which this definition should be applied</param>
        /// <param name="displayName">Decsription for the field</param>
        public FieldConditionDefinitionViewModel(FieldDefinition definition, Entity entity, string displayName) : base(displayName, entity)
        {
            if (definition == null)
            {
                // Every property reads Definition, so a null definition is rejected here.
                throw new ArgumentNullException(nameof(definition));
            }

            Definition = definition;
        }

        /// <inheritdoc />
        public override ConditionDescription CreateConditionDescription()
        {
            // Each call creates a new condition that shares this definition.
            return new FieldConditionDescription
            {
                Definition = Definition
            };
        }
    }
}
