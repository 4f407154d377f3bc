/*
 * Sorts inspection plan entities by the value of one characteristic attribute, chosen by Key.
 * CalcValue supplies the value that the base Compare caches, orders and breaks ties on by name.
 * GetName builds a localized label from the configured attribute name or the raw number. Serialize
 * writes Key after the base fields, and Deserialize offers each node to the base first.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
	/// <inheritdoc />
	public class CharacteristicAttributeCharacteristicComparer : MultiCharacteristicComparer
	{
		/// <summary>
		/// Creates a new Instance of <see cref="CharacteristicAttributeCharacteristicComparer"/>
		/// </summary>
		public CharacteristicAttributeCharacteristicComparer()
		{
		}

		/// <summary>
		/// Key to sort by. Must be <see cref="ushort"/> typed.
		/// </summary>
		public int Key { get; set; }

		/// <inheritdoc />
		public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
		{
			// Key is cast to ushort, so 65536 wraps to 0. Without a configuration, or for a key
			// that is not a characteristic key, the label shows the number, for example "2005".
			var characteristicKeyName = inspectionPlanLookupService?.Configuration != null && inspectionPlanLookupService.Configuration.IsCharacteristicKey((ushort) this.Key)
				? inspectionPlanLookupService.Configuration.GetName((ushort) this.Key)
				: this.Key.ToString();


			return ResourceHelper.Format<MultiCharacteristicComparer>(nameof(CharacteristicAttributeCharacteristicComparer),
				characteristicKeyName);
		}

		/// <inheritdoc />
		protected override object CalcValue(IInspectionPlanEntity entity)
		{
			object result = null;
			// A null entity yields null, which the base Compare sorts after any entity with a
			// value.
			if (entity != null)
			{
				result = entity[(ushort) this.Key];
				// A catalog entry with key 0 is treated like a missing attribute, so it sorts last
				// instead of competing with real entries.
				if (result is CatalogEntry catEntry && catEntry.Key == 0)
					result = null;
			}

			return result;
		}

		/// <inheritdoc />
		public override bool Equals(object obj) => obj is CharacteristicAttributeCharacteristicComparer c && base.Equals(obj) && this.Key == c.Key;

		/// <inheritdoc />
		public override int GetHashCode() => base.GetHashCode() ^ this.Key.GetHashCode();

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// The element name matches the check in Deserialize, so a saved Key reads back.
			node.WriteIntegerElement(nameof(this.Key), this.Key);
		}

		/// <inheritdoc />
		public override bool Deserialize(IReadableNode node)
		{
			// The base claims the SortOrder and DataSource nodes; true stops further matching.
			if (base.Deserialize(node))
				return true;

			if (node.Name == nameof(this.Key))
			{
				this.Key = node.ReadIntegerElement();
				return true;
			}

			// False tells the caller this node belongs to neither level.
			return false;
		}
	}
}
