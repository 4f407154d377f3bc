/*
 * Wraps an attribute definition for display. It exposes the key, the description as Name and the
 * kind flags, plus an optional entity type that notifies on change.
 */
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	/// <summary>
	/// Shows entries in the debugger as "[Key] Name (EntityType)".
	/// </summary>
	[DebuggerDisplay("[{" + nameof(Key) + "}] {" + nameof(Name) + "} ({" + nameof(EntityType) + "})")]
	public class AttributeDefinitionViewModel : ViewModelBase<AbstractAttributeDefinition> {

		private Entity? _EntityType;
		
		public AttributeDefinitionViewModel(AbstractAttributeDefinition model, Entity? entityType = null) : base(model) {
			_EntityType = entityType;
		}

		public Entity? EntityType {
			get {
				return _EntityType;
			}
			set {
				Set(ref _EntityType, value);
			}
		}

		/// <summary>
		/// Only plain AttributeDefinition models report an alphanumeric or date type, and catalog
		/// definitions report neither.
		/// </summary>
		public bool IsAlphaNumeric {
			get {
				return Model is AttributeDefinition attributeDefinition && attributeDefinition.Type == AttributeType.AlphaNumeric;
			}
		}

		public bool IsCatalogueAttribute {
			get {
				return Model is CatalogAttributeDefinition;
			}
		}

		public bool IsDateAttribute {
			get {
				return Model is AttributeDefinition attributeDefinition && attributeDefinition.Type == AttributeType.DateTime;
			}
		}

		public ushort Key {
			get {
				return Model.Key;
			}
		}

		public string Name {
			get {
				return Model.Description;
			}
		}
	}
}
