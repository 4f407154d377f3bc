/*
 * Sorts characteristics by a measurement value attribute, chosen by Key, read from the
 * measurements that the base GetMeasurements picks by DataSource. CalcValue gathers each
 * measurement's value for the entity's Uuid and skips measurements without a value or without the
 * attribute. It then keeps the largest attribute value, so values 3 and 7 give 7. When nothing is
 * found the result is null, and the base Compare puts that characteristic after those with values.
 * The name, equality and serialization follow the same pattern as the characteristic attribute
 * comparer.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
	/// <inheritdoc />
	public class MeasurementValueAttributeCharacteristicsComparer : MultiCharacteristicComparer
	{
		/// <summary>
		/// Creates a new Instance of <see cref="MeasurementValueAttributeCharacteristicsComparer"/>
		/// </summary>
		public MeasurementValueAttributeCharacteristicsComparer()
		{
		}

		/// <summary>
		/// Key to sort by. Must be <see cref="ushort"/> typed.
		/// </summary>
		public int Key { get; set; }

		/// <inheritdoc />
		public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
		{
			// Only keys known as measurement value keys get their configured name. Any other key,
			// or a missing configuration, falls back to the number.
			var valueKeyName = inspectionPlanLookupService?.Configuration != null && inspectionPlanLookupService.Configuration.IsValueKey((ushort) this.Key)
				? inspectionPlanLookupService.Configuration.GetName((ushort) this.Key)
				: this.Key.ToString();

			// The resource is looked up under this class's name and formatted with the key label.
			return ResourceHelper.Format<MultiCharacteristicComparer>(nameof(MeasurementValueAttributeCharacteristicsComparer), valueKeyName);
		}

		/// <inheritdoc />
		protected override object CalcValue(IInspectionPlanEntity entity) =>
		(
			from m in GetMeasurements()
			from g in m
			select g[entity.Uuid]
		).FilterNull()
			.Select(value => value.GetValue((ushort) this.Key))
			.FilterNull()
			.OrderByDescending(k => k)
			.FirstOrDefault();

		/// <inheritdoc />
		public override bool Equals(object obj) => obj is MeasurementValueAttributeCharacteristicsComparer c && base.Equals(obj) && this.Key == c.Key;

		/// <inheritdoc />
		public override int GetHashCode() => this.Key.GetHashCode();

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			// Base fields are written first, and Deserialize mirrors this by offering each node to
			// the base before checking Key.
			base.Serialize(node);

			node.WriteIntegerElement(nameof(this.Key), this.Key);
		}

		/// <inheritdoc />
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
				return true;

			// Only a node named exactly "Key" is claimed here.
			if (node.Name == nameof(this.Key))
			{
				// The stored integer is kept as is and cast to ushort only when used.
				this.Key = node.ReadIntegerElement();
				return true;
			}

			// Unrecognized nodes return false so the caller can handle them.
			return false;
		}
	}
}
