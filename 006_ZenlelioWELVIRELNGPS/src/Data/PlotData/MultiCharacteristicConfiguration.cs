/*
 * Holds inspection plan entities selected together, with their common parent path computed once at
 * construction. Callers look entities up by path, get short names relative to that common parent,
 * or group entities by part. The directly checked parts set decides which ancestor part each
 * entity is grouped under. Equality and hashing depend only on the item array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
	public class MultiCharacteristicConfiguration
	{
		private IDictionary<PathInformation, IInspectionPlanEntity> _ItemsDictionary;
		private readonly HashSet<PathInformation> _DirectCheckedParts;


		public MultiCharacteristicConfiguration(IInspectionPlanEntity[] items, HashSet<PathInformation> directCheckedParts)
		{
			Items = items;
			CommonParentPath = QdbDataProviderHelper.FindCommonParent(items);
			_DirectCheckedParts = directCheckedParts;
		}

		#region properties

		public IInspectionPlanEntity this[PathInformation path]
		{
			get
			{
				if (path == null) return null;

				if (_ItemsDictionary == null)
				{
					// Built on the first lookup and reused after that; ToDictionary throws if two
					// items share a path.
					_ItemsDictionary = Items.ToDictionary(i => i.Path);
				}

				// A null path, or one not among the items, yields null.
				IInspectionPlanEntity entity = null;
				_ItemsDictionary.TryGetValue(path, out entity);

				return entity;
			}
		}

		public IInspectionPlanEntity[] Items { get; }

		public List<KeyValuePair<PathInformation, List<IInspectionPlanEntity>>> CharacteristicsGroupedByPart
		{
			get
			{
				// Rebuilt on every read. Groups appear in the order their first entity appears in
				// Items.
				List<KeyValuePair<PathInformation, List<IInspectionPlanEntity>>> CharacteristicsGroupedByPart = new List<KeyValuePair<PathInformation, List<IInspectionPlanEntity>>>();
				// With no items, each directly checked part still gets an empty group.
				if (this.Items.Length == 0)
				{
					foreach (PathInformation direct_check_part in _DirectCheckedParts)
					{
						CharacteristicsGroupedByPart.Add(new KeyValuePair<PathInformation, List<IInspectionPlanEntity>>(direct_check_part, new List<IInspectionPlanEntity>()));
					}

					return CharacteristicsGroupedByPart;
				}
				// create part-grouped structure
				List<PathInformation> PartsList = new List<PathInformation>();
				foreach (IInspectionPlanEntity entity in Items)
				{
					PathInformation entity_part_path = this.GetGroupingPartPath(entity.Path);
					if (!PartsList.Contains(entity_part_path))
					{
						PartsList.Add(entity_part_path);
						CharacteristicsGroupedByPart.Add(new KeyValuePair<PathInformation, List<IInspectionPlanEntity>>(entity_part_path, new List<IInspectionPlanEntity>()));
					}
					// PartsList and the group list are appended together, so an index in one
					// matches the other.
					int index = PartsList.IndexOf(entity_part_path);
					CharacteristicsGroupedByPart[index].Value.Add(entity);
				}

				return CharacteristicsGroupedByPart;
			}
		}


		public PathInformation CommonParentPath { get; }

		#endregion

		public string GetShortCharacteristicName(IInspectionPlanEntity entity)
		{
			return entity.GetShortCharacteristicName(this.CommonParentPath);
		}

		public PathInformation GetGroupingPartPath(PathInformation path)
		{
			// With no directly checked parts, the group is the immediate parent part. Otherwise it
			// climbs to the nearest directly checked ancestor part, ending at the root if none
			// matches.
			PathInformation grouping_part_path = path.ParentPartPath;
			if (_DirectCheckedParts.Count > 0)
			{
				while (!grouping_part_path.IsRoot && !_DirectCheckedParts.Contains(grouping_part_path))
				{
					grouping_part_path = grouping_part_path.ParentPartPath;
				}
			}

			return grouping_part_path;
		}

		#region Override / Equals Implementation

		public static bool Equals(MultiCharacteristicConfiguration c1, MultiCharacteristicConfiguration c2)
		{
			// Items are compared pairwise in order, so the same entities in another order are
			// unequal. A null on either side, or both, gives false.
			bool result = c1 != null && c2 != null && c1.Items.Length == c2.Items.Length;
			if (result)
			{
				for (int i = 0; i < c1.Items.Length && result; i++)
				{
					result &= c1.Items[i].Equals(c2.Items[i]);
				}
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as MultiCharacteristicConfiguration);
		}

		public bool Equals(MultiCharacteristicConfiguration config)
		{
			return Equals(this, config);
		}

		public override int GetHashCode()
		{
			int hash = 0;
			// XOR ignores order, so equal configurations hash alike; an empty one hashes to zero.
			foreach (var item in Items)
			{
				hash ^= item.GetHashCode();
			}

			return hash;
		}

		#endregion
	}
}
