/*
 * Holds the user-editable conditions for selecting inspection-plan entities (root part, name
 * pattern, path glob, attribute criteria, virtual attribute filters and an optional set of visible
 * paths) and tests entities against them. Each setter that changes a value calls OnChanged.
 * OnChanged drops the cached AndFilterChain and raises Changed unless events are suspended.
 * IsDirectMatch and the Begin/EndFilterOperation pair rebuild that chain lazily on first use after
 * a change. FilterMode decides whether the visible paths are ignored, combined with the chain, or
 * used alone. The same state is written to and read back from XML nodes, and can be rendered as a
 * readable summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using static System.String;
using InspectionPlanEntity = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanEntity;
using Operation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation;
using PathInformation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
	public sealed class Filter : ISerializable, IExtendedSerializable, IFilter
	{
		/// <summary>
		/// A name made of just this one character counts as no name condition, both in
		/// HasConditions and in BuildFilterChain.
		/// </summary>
		public const char WildcardChar = '*';
		private const string WildcardString = "*";
		/// <summary>
		/// Compiled form of the current conditions; null means stale, and the next match or filter
		/// operation rebuilds it.
		/// </summary>
		private AndFilterChain<IInspectionPlanEntity> _FilterChain;
		private PathInformation _Root;
		private bool _RootPartOnly;
		private string _CharacteristicPath;
		/// <summary>
		/// While this is false, OnChanged only sets _EventsPending, so a batch of edits can be
		/// reported by one Changed event from EnableEventHandling.
		/// </summary>
		private bool _EventsEnabled = true;
		private bool _EventsPending;
		private AttributeConditionDescription[] _CharacteristicCriterias = new AttributeConditionDescription[0];
		private VirtualAttributeFilter[] _VirtualAttributeFilters = new VirtualAttributeFilter[0];
		private FilterMode _FilterMode = FilterMode.DontUseVisiblePaths;

		/// <summary>
		/// Adding to or clearing this set does not call OnChanged; only FilterMode decides whether
		/// it takes part in matching.
		/// </summary>
		public HashSet<PathInformation> VisiblePaths
		{
			get;
		} = new HashSet<PathInformation>();

		public bool RootPartOnly
		{
			get
			{
				return this._RootPartOnly;
			}
			set
			{
				if (this._RootPartOnly != value)
				{
					this._RootPartOnly = value;
					this.OnChanged();
				}
			}
		}

		private string _CharacteristicName;

		public string CharacteristicName
		{
			get
			{
				return this._CharacteristicName ?? "";
			}
			set
			{
				// Null becomes empty and surrounding whitespace is trimmed before comparing, so
				// assigning "A " when the name is already "A" raises no change.
				value = (value ?? "").Trim();

				if (this._CharacteristicName != value)
				{
					this._CharacteristicName = value;
					this.OnChanged();
				}
			}
		}

		public string CharacteristicPath
		{
			get
			{
				return this._CharacteristicPath ?? "";
			}
			set
			{
				value = (value ?? "").Trim();

				if (this._CharacteristicPath != value)
				{
					this._CharacteristicPath = value;
					this.OnChanged();
				}
			}
		}

		public AttributeConditionDescription[] CharacteristicCriterias
		{
			get
			{
				return this._CharacteristicCriterias;
			}
			set
			{
				// Null is treated as an empty array. Assigning an empty array while the current
				// one is empty is not reported. Any other assignment, even of identical content,
				// replaces the array and raises a change.
				if (value == null)
				{
					value = new AttributeConditionDescription[0];
				}
				if (value.Length != 0 || this._CharacteristicCriterias.Length != 0)
				{
					var newValues = new List<AttributeConditionDescription>(value.Length);
					// Criteria without a Definition are dropped, so the stored array can be
					// shorter than the one assigned.
					newValues.AddRange(value.Where(desc => desc.Definition != null));
					_CharacteristicCriterias = newValues.ToArray();
					OnChanged();
				}
			}
		}

		public VirtualAttributeFilter[] VirtualAttributeFilters
		{
			get
			{
				return this._VirtualAttributeFilters;
			}
			set
			{
				if (value == null)
				{
					value = new VirtualAttributeFilter[0];
				}
				if (value.Length != 0 || this._VirtualAttributeFilters.Length != 0)
				{
					// Unlike CharacteristicCriterias, the assigned array is stored as given, with
					// no entries removed.
					this._VirtualAttributeFilters = value;
					this.OnChanged();
				}
			}
		}

		public FilterMode FilterMode
		{
			get
			{
				return this._FilterMode;
			}
			set
			{
				if (this._FilterMode != value)
				{
					this._FilterMode = value;
					this.OnChanged();
				}
			}
		}

		public bool HasConditions
		{
			get
			{
				// Reports no conditions only when the root is unset or the global root, and
				// criteria, path, name (empty or just "*") and virtual filters are all empty;
				// RootPartOnly, FilterMode and VisiblePaths are not consulted.
				if (_Root == null || _Root == PathInformation.Root)
				{
					if (0 == CharacteristicCriterias.Length && string.IsNullOrEmpty(CharacteristicPath) && (0 == CharacteristicName.Length || CharacteristicName.Equals(WildcardString)) && 0 == VirtualAttributeFilters.Length)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal void OnChanged()
		{
			// The cache is dropped even while events are suspended, so the next match rebuilds it
			// from the current settings.
			this._FilterChain = null;
			if (!this._EventsEnabled)
			{
				this._EventsPending = true;
				return;
			}
			this._Changed.Invoke(this, EventArgs.Empty);
		}

		private void BuildFilterChain()
		{
			_FilterChain = new AndFilterChain<IInspectionPlanEntity>();

			// The entry is added only for a non-root Root; RootPartOnlyFilterChainEntry throws
			// ArgumentException if that Root is not a part path.
			if (Root != null && !Root.IsRoot && RootPartOnly)
			{
				_FilterChain.Entries.Add(new RootPartOnlyFilterChainEntry(Root));
			}

			if (0 < this.CharacteristicName.Length)
			{
				// A lone "*" adds no entry and so lets every name through; "*" is skipped, while
				// "*ab" or "a*" becomes a Like entry.
				if ((CharacteristicName[0] != WildcardChar) || (1 < CharacteristicName.Length))
				{
					this._FilterChain.Entries.Add(new EntityNameStringFilterChainEntity(CharacteristicName, Operation.Like));
				}
			}

			if (!string.IsNullOrEmpty(this._CharacteristicPath))
			{
				this._FilterChain.Entries.Add(new EntityPathFilterChainEntity(CharacteristicPath));
			}

			if (CharacteristicCriterias.Length != 0)
			{
				foreach (AttributeConditionDescription criteria in this.CharacteristicCriterias)
				{
					// One criterion can yield several entries, and all of them join the top-level
					// AND.
					this._FilterChain.Entries.AddRange(FilterChainHelper.BuildAttributeConditionFilterChain<IInspectionPlanEntity>(criteria));
				}
			}

			if (this.VirtualAttributeFilters.Length != 0)
			{
				// All virtual filters are grouped in one nested AND chain, one entry per filter.
				_FilterChain.Entries.Add(new AndFilterChain<IInspectionPlanEntity>(VirtualAttributeFilters.Select(f => new VirtualAttributeFilterChainEntity(f))));
			}
		}

		public void RemoveVisiblePathsFilter()
		{
			// Suspending events makes the clear and the mode change report as a single Changed
			// event. Passing true raises it even when FilterMode was already DontUseVisiblePaths,
			// since clearing VisiblePaths does not notify by itself.
			DisableEventHandling();
			VisiblePaths.Clear();
			FilterMode = FilterMode.DontUseVisiblePaths;
			EnableEventHandling(true);
		}

		public string FilterToString(IInspectionPlanLookupService inspectionPlanLookupService, bool full)
		{
			var stringBuilder = new StringBuilder();
			if (Root != null)
			{
				// The root line appears regardless of full.
				stringBuilder.Append(ResourceHelper.Get<Filter>("RootPart")).Append(" ").Append(Root).AppendLine();
			}

			if (full && !IsNullOrEmpty(this.CharacteristicName))
			{
				stringBuilder.Append(ResourceHelper.Get<Filter>("CharacteristicName")).Append(" ").Append(this.CharacteristicName).AppendLine();
			}

			if (full && !IsNullOrEmpty(this.CharacteristicPath))
			{
				stringBuilder.Append(ResourceHelper.Get<Filter>("CharacteristicPath")).Append(" ").Append(this.CharacteristicPath).AppendLine();
			}

			if (this.CharacteristicCriterias.Length != 0)
			{
				// Criteria are rendered only when a lookup service with a configuration is given,
				// because ConvertToString needs its configuration and catalogs.
				if (inspectionPlanLookupService?.Configuration != null)
				{
					foreach (AttributeConditionDescription criteria in this.CharacteristicCriterias)
					{
						// In the short form, criteria whose definition key is 2342 are left out.
						if (!full && criteria.Definition.Key == 2342)
							continue;

						stringBuilder.Append(criteria.ConvertToString(inspectionPlanLookupService.Configuration, inspectionPlanLookupService.Catalogs));
						stringBuilder.AppendLine();
					}
				}
			}

			if (VirtualAttributeFilters.Length != 0)
			{
				foreach (VirtualAttributeFilter virtualAttributeFilter in VirtualAttributeFilters)
				{
					stringBuilder.Append(virtualAttributeFilter).AppendLine();
				}
			}

			if (FilterMode == FilterMode.UseVisiblePaths || FilterMode == FilterMode.UseVisiblePathsExclusively)
			{
				if (this.VisiblePaths.Count > 0)
				{
					stringBuilder.Append(ResourceHelper.Get<Filter>("Filterlist")).Append(" ").AppendLine();
					var charactersCount = VisiblePaths.Count(p => p.Type == InspectionPlanEntity.Characteristic);
					// Up to 40 characteristic paths are listed one per line; with 41 or more, only
					// their count is shown.
					if (charactersCount <= 40)
					{
						foreach (PathInformation visiblePath in this.VisiblePaths)
						{
							if (visiblePath.Type == InspectionPlanEntity.Characteristic)
							{
								stringBuilder.Append(visiblePath).AppendLine();
							}
						}
					}
					else
					{
						stringBuilder.Append("( " + charactersCount + " " + ResourceHelper.Get<Filter>("Characteristics") + " )");
					}
				}
			}

			return stringBuilder.ToString();
		}

		public void EnableEventHandling(bool raiseEvent = false)
		{
			this._EventsEnabled = true;
			// Either a pending change or an explicit request raises exactly one OnChanged, and the
			// pending flag is cleared first.
			if (this._EventsPending | raiseEvent)
			{
				this._EventsPending = false;
				this.OnChanged();
			}
		}

		public void DisableEventHandling()
		{
			this._EventsEnabled = false;
		}

		/// <summary>
		/// Criteria read from nodes older than this version also get their wildcards converted in
		/// Deserialize.
		/// </summary>
		private static readonly Version Version_4_8_1 = new Version(4, 8, 1);

		public void BeginDeserialization(Version version)
		{
			// Resets root, name, criteria and virtual filters before reading; the fields are set
			// directly, so no Changed event is raised.
			_Root = null;
			_CharacteristicName = null;
			_CharacteristicCriterias = new AttributeConditionDescription[0];
			_VirtualAttributeFilters = new VirtualAttributeFilter[0];
		}

		public void EndDeserialization(Version version)
		{
		}

		public void Serialize(IWritableNode node)
		{
			if (Root != null)
				node.WriteStringElement("RootPart", DataService.Converters.PathInformationExtension.ToSoap(Root).GetXML());
			node.WriteStringElement("CharacteristicName", this.CharacteristicName);
			node.WriteStringElement("CharacteristicPath", this._CharacteristicPath ?? "");

			node.PushNode("CharacteristicCriterias");
			foreach (var criteria in this._CharacteristicCriterias)
			{
				node.PushNode("CharacteristicCriteria");
				criteria.Serialize(node);
				node.PopNode();
			}
			node.PopNode();

			node.PushNode("VirtualCharacteristicFilters");
			foreach (var criteria in this._VirtualAttributeFilters)
			{
				node.PushNode("VirtualCharacteristicFilter");
				// Type info goes before the filter's own data so Deserialize can create the
				// concrete VirtualAttributeFilter subtype.
				node.WriteTypeInfo(criteria);
				criteria.Serialize(node);
				node.PopNode();
			}
			node.PopNode();
		}

		public bool Deserialize(IReadableNode node)
		{
			// Handles one child node chosen by its name and returns false for any other name.
			// Fields are assigned directly, without OnChanged.
			switch (node.Name)
			{
				case "RootPart":
					var rootPart = node.ReadStringElement().GetObject<DataService.Soap.PathInformation>();
					this._Root = DataService.Converters.PathInformationExtension.ToRest(rootPart);
					break;
				case "CharacteristicName":
					this._CharacteristicName = node.ReadStringElement();
					break;
				case "CharacteristicPath":
					this._CharacteristicPath = node.ReadStringElement();
					break;
				case "CharacteristicCriterias":
				{
					List<AttributeConditionDescription> newList = new List<AttributeConditionDescription>();
					foreach (var childNode in node.ReadNodes("CharacteristicCriteria"))
					{
						var description = AttributeConditionDescription.Deserialize(childNode);
						// Each criterion is upgraded with its own node's version, while the
						// wildcard conversion below is chosen by the container node's version.
						ConditionDescription.ConvertTo56(description, childNode.Version);
						newList.Add(description);
					}
					if (node.Version < Version_4_8_1)
					{
						foreach (var val in newList)
						{
							ConditionDescription.ConvertWildcards(val);
						}
					}
					this._CharacteristicCriterias = newList.ToArray();
					break;
				}
				case "VirtualCharacteristicFilters":
				{
					var newList = new List<VirtualAttributeFilter>();
					foreach (IReadableNode childNode in node.ReadNodes())
					{
						VirtualAttributeFilter virtualAttributeFilter = (VirtualAttributeFilter)childNode.CreateObjectFromTypeInfo();
						// Children whose type info yields no object are skipped.
						if (virtualAttributeFilter != null)
						{
							childNode.Deserialize(virtualAttributeFilter);
							newList.Add(virtualAttributeFilter);
						}
					}
					this._VirtualAttributeFilters = newList.ToArray();
					break;
				}
				default:
					return false;
			}
			return true;
		}

		public PathInformation Root
		{
			get
			{
				return this._Root;
			}
			set
			{
				if (this._Root != value)
				{
					this._Root = value;
					this.OnChanged();
				}
			}
		}

		public event EventHandler<EventArgs> Changed
		{
			// Synchronized locks the instance, so concurrent subscribe and unsubscribe calls run
			// one after another; each stores the handler value returned by Add or Remove.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this._Changed = this._Changed.Add(value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this._Changed = this._Changed.Remove(value);
			}
		}

		private WeakEventHandler<EventArgs> _Changed = WeakEventHandler<EventArgs>.Empty;

		public bool IsDirectMatch(IInspectionPlanEntity entity)
		{
			// In UseVisiblePaths an entity must be in VisiblePaths and also pass the chain. In
			// UseVisiblePathsExclusively only membership counts. Otherwise only the chain decides,
			// and a chain with no entries accepts every entity.
			if (_FilterChain == null)
				BuildFilterChain();

			switch (FilterMode)
			{
				case FilterMode.UseVisiblePaths:
					return _FilterChain != null && VisiblePaths.Contains(entity.Path) && _FilterChain.IsValid(entity);
				case FilterMode.UseVisiblePathsExclusively:
					return VisiblePaths.Contains(entity.Path);
			}
			return _FilterChain != null && _FilterChain.IsValid(entity);
		}

		public void BeginFilterOperation()
		{
			// Begin and End act on the cached chain, so a setting changed between them discards it
			// and End reaches a newly built chain instead.
			if (_FilterChain == null)
				BuildFilterChain();
			_FilterChain.BeginFilterOperation();
		}

		public void EndFilterOperation()
		{
			if (_FilterChain == null)
				BuildFilterChain();
			_FilterChain.EndFilterOperation();
		}

		private class EntityNameStringFilterChainEntity : StringFilterChainEntry<IInspectionPlanEntity>
		{
			public EntityNameStringFilterChainEntity(string targetString, Operation operation) :
				base(targetString, operation)
			{
			}

			protected override string GetString(IInspectionPlanEntity entity)
			{
				// Matches against the entity path's Name rather than the whole path.
				return entity.Path.Name;
			}
		}

		private class EntityPathFilterChainEntity : FilterChain<IInspectionPlanEntity>
		{
			private readonly Regex _Regex;

			public EntityPathFilterChainEntity(string filter)
			{
				// The glob is converted with "/" as separator; if no regex results, IsValid
				// accepts every entity.
				_Regex = filter.PathGlobbingToRegex("/", true);
			}

			public override bool IsValid(IInspectionPlanEntity entity)
			{
				return _Regex?.IsMatch(DataService.Rest.PathInformationExtension.PrepareForPathGlobbing(entity.Path)) ?? true;
			}
		}

		private class RootPartOnlyFilterChainEntry : FilterChain<IInspectionPlanEntity>
		{
			private readonly PathInformation _RootPart;
			
			public RootPartOnlyFilterChainEntry(PathInformation rootPart)
			{
				if (rootPart.Type != InspectionPlanEntity.Part)
					throw new ArgumentException("root part filter needs a part path", "rootPart");
				_RootPart = rootPart;
			}

			public override bool IsValid(IInspectionPlanEntity entity)
			{
				// Accepts only non-part entities whose parent part is exactly the root. A
				// characteristic directly under the root passes, while a sub-part of the root and
				// a characteristic under that sub-part both fail.
				return ((entity.Path.ParentPartPath == _RootPart) && (entity.Path.Type != InspectionPlanEntity.Part));
			}
		}
		
		private class VirtualAttributeFilterChainEntity : FilterChain<IInspectionPlanEntity>
		{
			private readonly VirtualAttributeFilter _Filter;

			public VirtualAttributeFilterChainEntity(VirtualAttributeFilter filter)
			{
				this._Filter = filter;
			}

			public override bool IsValid(IInspectionPlanEntity entity)
			{
				return this._Filter.IsValid(entity);
			}

			public override void BeginFilterOperation()
			{
				base.BeginFilterOperation();
				// Forwarding keeps the wrapped filter's Begin and End calls paired with the
				// chain's own.
				_Filter.BeginFilterOperation();
			}

			public override void EndFilterOperation()
			{
				base.EndFilterOperation();
				_Filter.EndFilterOperation();
			}
		}
	}
}
