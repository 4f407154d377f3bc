/*
 * Holds the user's input for a new attribute definition: key, entity, description, data type,
 * length and catalog. The base class checks the key against the existing keys. Defaults are a
 * localized description, length 200 and the first catalog's Uuid, or Guid.Empty when there are no
 * catalogs. Changing the key picks the entity from the key's range.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class AttributeCreateViewModel : KeyEditingViewModel {

		private Entity _Entity;

		private AttributeDefinitionType _DataType;
		private string _Description = ResourceHelper.Get<AttributeCreateViewModel>("DefaultDescription");
		private ushort _Length = 200;
		
		private System.Guid _Catalog;
		
		public AttributeCreateViewModel(IEnumerable<ushort> existingKeys, ushort suggestedKey, ICollection<Catalog> catalogs) : base(existingKeys, suggestedKey) {

			// Null catalogs leave Catalogs null.
			Catalogs = catalogs?.ToList();
			 
			_Entity = Entity;

			_Catalog	= catalogs?.FirstOrDefault()?.Uuid ?? System.Guid.Empty;
		}

		public IEnumerable<Catalog> Catalogs { get; }

		public Entity Entity {
			get {
				return _Entity;
			}

			set {
				Set(ref _Entity, value);
			}
		}

		public string Description {
			get {
				return _Description;
			}
			set {
				Set(ref _Description, value);
			}
		}

		public AttributeDefinitionType DataType {
			get {
				return _DataType;
			}
			set {
				Set(ref _DataType, value);
			}
		}
		
		public ushort Length {
			get {
				return _Length;
			}
			set {
				Set(ref _Length, value);
			}
		}

		public System.Guid Catalog {
			get {
				return _Catalog;
			}
			set {
				Set(ref _Catalog, value);
			}
		}
		
		protected override void OnKeyChanged() {
			base.OnKeyChanged();

			// Keys map by thousands, e.g. 2500 gives Characteristic and 4100 gives Catalog. Keys
			// 0, 3000–3999 and 5000 or more leave Entity unchanged.
			if (Key > 0 && Key < 1000) {
				Entity = Entity.Value;
			} else if (Key >= 1000 && Key < 2000) {
				Entity = Entity.Part;
			} else if (Key >= 2000 && Key < 3000) {
				Entity = Entity.Characteristic;
			} else if (Key >= 4000 && Key < 5000) {
				Entity = Entity.Catalog;
			}
		}
	}
}
