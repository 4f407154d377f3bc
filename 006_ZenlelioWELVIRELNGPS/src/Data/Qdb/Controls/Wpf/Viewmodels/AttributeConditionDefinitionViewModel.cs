/*
 * Describes an attribute that a search condition can be built on. It wraps the
 * AbstractAttributeDefinition and derives the condition's kind flags and search key from it.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class AttributeConditionDefinitionViewModel : ConditionDefinitionViewModel {

		public AttributeConditionDefinitionViewModel(AbstractAttributeDefinition definition, Entity entity) : base(definition.Description, entity) {
			if (definition == null) {
				throw new ArgumentNullException(nameof(definition));
			}

			Definition = definition;
		}
		
		public AbstractAttributeDefinition Definition { get; }

		public ushort Key {
			get {
				return Definition.Key;
			}
		}

		/// <summary>
		/// Only a plain AttributeDefinition carries a Type, so catalog attribute definitions are
		/// never alphanumeric or date here.
		/// </summary>
		public override bool IsAlphaNumeric {
			get {
				return Definition is AttributeDefinition attributeDefinition && attributeDefinition.Type == AttributeType.AlphaNumeric;
			}
		}

		public override bool IsCatalogueAttribute {
			get {
				return Definition is CatalogAttributeDefinition;
			}
		}

		public override bool IsDate {
			get {
				return Definition is AttributeDefinition attributeDefinition && attributeDefinition.Type == AttributeType.DateTime;
			}
		}

		/// <summary>
		/// The key as a decimal string, e.g. key 1001 gives "1001".
		/// </summary>
		public override string SearchKey {
			get {
				return Key.ToString();
			}
		}

		public override ConditionDefinitionType Type {
			get {
				return ConditionDefinitionType.Attribute;
			}
		}

		/// <summary>
		/// Each call returns a new description that refers to the same Definition instance.
		/// </summary>
		public override ConditionDescription CreateConditionDescription() {
			return new AttributeConditionDescription {
				Definition = Definition
			};
		}
	}
}
