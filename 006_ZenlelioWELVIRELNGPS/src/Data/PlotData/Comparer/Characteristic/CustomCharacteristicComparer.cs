using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
	/// <summary>
	/// Compares a set of characteristics by their order in a set of paths.
	/// contains all relevant information ex serialization
	/// </summary>
	public class CustomCharacteristicComparer : MultiCharacteristicComparer
	{
		/// <summary>
		/// Maps each path to its position in the user-defined order; a path can appear only once,
		/// since Add throws on a duplicate.
		/// </summary>
		private readonly Dictionary<PathInformation, int> _OrderedPathList;

		/// <summary>
		/// Create a new instance of <see cref="CustomCharacteristicComparer"/>
		/// </summary>
		public CustomCharacteristicComparer() : this(null)
		{
		}

		/// <summary>
		/// Create a new instance of <see cref="CustomCharacteristicComparer"/>
		/// </summary>
		private CustomCharacteristicComparer(IEnumerable<PathInformation> orderedPathList)
		{
			// The dictionary is always created, so an empty or null list gives a comparer that
			// returns null for every entity.
			this._OrderedPathList = new Dictionary<PathInformation, int>();

			if (orderedPathList == null)
				return;

			var index = 0;
			foreach (var path in orderedPathList)
			{
				this._OrderedPathList.Add(path, index++);
			}
		}

		/// <summary>
		/// The ordered list of characteristics.
		/// Use this to persist the current ordered list.
		/// </summary>
		public IEnumerable<PathInformation> OrderedPaths => this._OrderedPathList.OrderBy(p => p.Value).Select(p => p.Key);

		/// <summary>
		/// Create a <see cref="CustomCharacteristicComparer"/> that orders measurements by their order in <paramref name="orderedPathList"/>.
		/// </summary>
		public static CustomCharacteristicComparer Create(IEnumerable<PathInformation> orderedPathList) => new CustomCharacteristicComparer(orderedPathList);

		/// <inheritdoc />
		public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
		{
			return ResourceHelper.Get<MultiCharacteristicComparer>(nameof(CustomCharacteristicComparer));
		}

		/// <inheritdoc />
		protected override object CalcValue(IInspectionPlanEntity entity)
		{
			if (entity == null)
				return null;

			// Paths missing from the list return null and so sort after all listed paths, ordered
			// among themselves by name.
			if (this._OrderedPathList.TryGetValue(entity.Path, out var value))
				return value;

			return null;
		}

		/// <inheritdoc />
		public override bool Equals(object obj) => obj is CustomCharacteristicComparer c && base.Equals(obj) && this.GetType() == c.GetType();

		/// <inheritdoc />
		public override int GetHashCode() => base.GetHashCode() ^ this.GetType().GetHashCode();

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.PushNode("OrderedPathList");
			foreach (var path in this.OrderedPaths)
			{
				node.PushNode("Path");
				foreach (var pathElement in path)
				{
					node.PushNode("N");
					// Each element is stored as "P" for a part and "C" for anything else;
					// Deserialize maps every type other than "P" back to a characteristic.
					node.WriteStringAttribute("T", pathElement.Type == InspectionPlanEntity.Part ? "P" : "C");
					node.WriteString(pathElement.Value);
					node.PopNode();
				}
				node.PopNode();
			}
			node.PopNode();
		}

		/// <inheritdoc />
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
				return true;

			if (node.Name == "OrderedPathList")
			{
				// The previous order is discarded, and positions restart at 0 in the order the
				// Path nodes are read.
				this._OrderedPathList.Clear();
				var index = 0;
				foreach (var path in node.ReadNodes())
				{
					// Any child node is read as a path element, whatever its name.
					var elements = path.ReadNodes().Select(pathNode => new PathElement(
						pathNode.ReadStringAttribute("T") == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic,
						pathNode.ReadStringElement()));

					this._OrderedPathList.Add(new PathInformation(elements), index++);
				}

				return true;
			}

			return false;
		}
	}
}
