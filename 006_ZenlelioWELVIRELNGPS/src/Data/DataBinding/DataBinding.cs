/*
 * Holds a serializable description of which data an element is bound to: the checked data names,
 * the multi-characteristic mode, and optional extras such as filters, comparers, a referenced
 * page, an AmsID and a generic flag. Property setters compare the new value with the current one
 * and, only on a real change, call OnChanged, which bumps an internal version counter and raises
 * Changed with the property name. The rarely set extras live in a details object created on first
 * write, so reading them never allocates. Serialize writes only non-default values, and
 * Deserialize handles one named node per call, returning false for names it does not know.
 * BeginDeserialization resets state before reading, and EndDeserialization normalizes it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
	public sealed class DataBinding : IExtendedSerializable
	{
		private static readonly DataName[] EmptyDataNames = new DataName[0];
		public static readonly DataName RootPartDataName = new DataName(PathInformation.Root);
		private static readonly Version Version74 = new Version(7, 4);
		private static readonly IPlotDataFilter[] EmptyPlotDataFilterList = new IPlotDataFilter[0];
		/// <summary>
		/// Groups the optional settings, so a binding that uses only data names and MultiType
		/// carries a single null reference instead of them.
		/// </summary>
		private class DataBindingDetails
		{
			public bool IsGeneric;
			public AmsID AmsID = AmsID.Empty;
			public InspectionPlanEntityComparer InspectionPlanComparer;
			public MultiCharacteristicComparer CharacteristicComparer;
			public MeasurementComparer MeasurementComparer;
			public IPlotDataFilter[] PlotDataFilters;
			public PageID? ReferencedPage;
			public Filter InspectionPlanFilter;
		}
		private DataBindingDetails _Details;
		/// <summary>
		/// Incremented atomically on every change, so callers can detect a modification by
		/// comparing two readings of Version.
		/// </summary>
		private int _Version;
		private MultiCharacteristicType _MultiType = MultiCharacteristicType.SelectedOnly;
		public IReadOnlyList<DataName> CheckedDataNames { get; private set; } = EmptyDataNames;

		public DataBinding()
		{
		}

		public DataBinding(PathInformation path)
			: this(new DataName(path))
		{
		}

		public DataBinding(DataName dataName)
		{
			// An empty data name adds no entry, so the binding keeps an empty list and IsEmpty can
			// still be true.
			if (!dataName.IsEmpty)
				CheckedDataNames = new[] { dataName };
		}

		public DataBinding(IReadOnlyList<DataName> dataNames)
		{
			// Keeps the caller's list reference; SetCheckedDataNames, by contrast, stores a copy.
			CheckedDataNames = dataNames;
		}

		public event EventHandler<PropertyChangedEventArgs> Changed;
		private DataBindingDetails Details
		{
			get
			{
				// Setters go through this property and may allocate, while getters read _Details
				// with null-conditionals and fall back to defaults.
				return _Details ?? (_Details = new DataBindingDetails());
			}
		}

		internal int Version
		{
			get { return _Version; }
		}

		public bool IsGeneric
		{
			get { return _Details?.IsGeneric == true; }
			set
			{
				if (Details.IsGeneric == value)
					return;

				Details.IsGeneric = value;
				OnChanged();
			}
		}

		public MultiCharacteristicType MultiType
		{
			get
			{
				return (_MultiType);
			}
			set
			{
				if (_MultiType == value)
					return;

				_MultiType = value;
				OnChanged();
			}
		}

		public PageID? ReferencedPage
		{
			get
			{
				return _Details?.ReferencedPage;
			}
			set
			{
				if (Details.ReferencedPage == value)
					return;

				Details.ReferencedPage = value;
				OnChanged();
			}
		}

		public IPlotDataFilter[] PlotDataFilters
		{
			get { return _Details?.PlotDataFilters ?? EmptyPlotDataFilterList; }
			set
			{
				// Null is normalized to the empty array. SequenceEqual compares element by
				// element, so assigning a new array holding the same filters raises no event.
				value = value ?? EmptyPlotDataFilterList;
				if (PlotDataFilters.SequenceEqual(value))
					return;

				Details.PlotDataFilters = value;
				OnChanged();
			}
		}

		public Filter InspectionPlanFilter
		{
			get
			{
				return _Details?.InspectionPlanFilter;
			}
			set
			{
				if (Equals(Details.InspectionPlanFilter, value))
					return;

				if (Details.InspectionPlanFilter != null)
					Details.InspectionPlanFilter.Changed -= InspectionPlanFilter_Changed;

				// When the first filter attached has no conditions, no Changed is raised. Every
				// other accepted assignment, including clearing the filter, raises Changed for
				// InspectionPlanFilter.
				var fireEventAfter = Details.InspectionPlanFilter == null && value != null && value.HasConditions == false;
				Details.InspectionPlanFilter = value;

				if (fireEventAfter == false)
					InspectionPlanFilter_Changed(this, EventArgs.Empty);

				// Subscribing to the new filter makes later edits inside it surface as changes of
				// this property.
				if (Details.InspectionPlanFilter != null)
					Details.InspectionPlanFilter.Changed += InspectionPlanFilter_Changed;
			}
		}

		public InspectionPlanEntityComparer InspectionPlanComparer
		{
			get
			{
				return _Details?.InspectionPlanComparer;
			}
			set
			{
				if (Equals(Details.InspectionPlanComparer, value))
					return;

				Details.InspectionPlanComparer = value;
				OnChanged();
			}
		}

		public MultiCharacteristicComparer CharacteristicComparer
		{
			get
			{
				return _Details?.CharacteristicComparer;
			}
			set
			{
				if (Equals(Details.CharacteristicComparer, value))
					return;

				Details.CharacteristicComparer = value;
				OnChanged();
			}
		}

		public MeasurementComparer MeasurementComparer
		{
			get
			{
				return _Details?.MeasurementComparer;
			}
			set
			{
				if (Equals(Details.MeasurementComparer, value))
					return;

				Details.MeasurementComparer = value;
				OnChanged();
			}
		}

		public AmsID AmsID
		{
			get
			{
				return _Details?.AmsID ?? AmsID.Empty;
			}
			set
			{
				if (Details.AmsID == value)
					return;

				Details.AmsID = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Updates the checked data names in this <see cref="DataBinding"/> instance.
		/// </summary>
		/// <param name="dataNames">List of data names.</param>
		/// <param name="force">If set to <see langword="true" />, the event is always raised, even when no change to the current
		/// property value would occur.</param>
		public void SetCheckedDataNames(IReadOnlyList<DataName> dataNames, bool force = false)
		{
			// Null counts as an empty list. For example, with [A] already checked and [A] passed,
			// nothing happens unless force is true. The ToArray copy keeps later edits to the
			// caller's list from leaking in.
			dataNames = dataNames ?? new DataName[0];

			if (force == false && CheckedDataNames.SequenceEqual(dataNames))
				return;

			CheckedDataNames = dataNames.ToArray();
			OnChanged(nameof(CheckedDataNames));
		}

		private void InspectionPlanFilter_Changed(object sender, EventArgs e)
		{
			OnChanged(nameof(InspectionPlanFilter));
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, for example "MultiType" when the
		/// call comes from that setter.
		/// </summary>
		private void OnChanged([CallerMemberName] string propertyName = "")
		{
			// Interlocked keeps concurrent increments from being lost.
			Interlocked.Increment(ref _Version);
			Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public bool IsEmpty()
		{
			// A mode for which WantsDataName returns false never counts as empty, and a generic
			// binding is never empty even with no names.
			return MultiType.WantsDataName() && CheckedDataNames.Count == 0 && IsGeneric == false;
		}

		public static bool IsNullOrEmpty(DataBinding dataBinding)
		{
			return dataBinding == null || dataBinding.IsEmpty();
		}

		public bool IsSingle()
		{
			// True only for exactly one checked name in SelectedOnly mode; the same name under any
			// other mode returns false.
			return MultiType == MultiCharacteristicType.SelectedOnly && CheckedDataNames.Count == 1;
		}

		public override string ToString()
		{
			var binding = new StringBuilder();

			if (IsGeneric)
				binding.Append(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<DataBinding>("SelectionInMonitor")).Append(" - ");

			binding.Append(new LocalizableEnumConverter(typeof(MultiCharacteristicType)).ConvertToString(MultiType)).Append(" - ");
			binding.Append(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Format<DataBinding>("SelectedDataNamesInfo", CheckedDataNames.Count));
			return binding.ToString();
		}

		#region Serialization
		public void Serialize(IWritableNode node)
		{
			// SelectedOnly is omitted because BeginDeserialization resets to it, so a missing
			// element reads back as the same value.
			if (MultiType != MultiCharacteristicType.SelectedOnly)
				node.WriteEnumElement("MultiType", MultiType);

			if (CheckedDataNames != null && CheckedDataNames.Count > 0)
			{
				node.PushNode("CheckedDN");
				foreach (var checkedDataName in CheckedDataNames)
				{
					node.PushNode("DN");
					node.WriteTypeInfo(checkedDataName);
					checkedDataName.Serialize(node);
					node.PopNode();
				}
				node.PopNode();
			}

			// Without details none of the optional values were ever set, so nothing further is
			// written.
			if (_Details == null)
				return;
			var referencedPage = ReferencedPage;
			if (referencedPage != null)
				referencedPage.Value.Serialize(node, "ReferencedPage");
			if (IsGeneric)
				node.WriteBooleanElement("IsGeneric", IsGeneric);
			// A filter without conditions is not written, so after reloading InspectionPlanFilter
			// is null rather than an empty filter.
			if (InspectionPlanFilter != null && InspectionPlanFilter.HasConditions)
			{
				node.PushNode("InspectionPlanFilter");
				node.WriteTypeInfo(InspectionPlanFilter);
				InspectionPlanFilter.Serialize(node);
				node.PopNode();
			}
			if (PlotDataFilters.Length > 0)
			{
				node.PushNode("PlotDataFilters");
				foreach (var plotDataFilter in PlotDataFilters)
				{
					node.PushNode("PlotDataFilter");
					node.WriteTypeInfo(plotDataFilter);
					plotDataFilter.Serialize(node);
					node.PopNode();
				}
				node.PopNode();
			}
			if (InspectionPlanComparer != null)
			{
				node.PushNode("InspectionPlanComparer");
				node.WriteTypeInfo(InspectionPlanComparer);
				InspectionPlanComparer.Serialize(node);
				node.PopNode();
			}
			if (CharacteristicComparer != null)
			{
				node.PushNode("CharacteristicComparer");
				node.WriteTypeInfo(CharacteristicComparer);
				CharacteristicComparer.Serialize(node);
				node.PopNode();
			}
			if (MeasurementComparer != null)
			{
				node.PushNode("MeasurementComparer");
				node.WriteTypeInfo(MeasurementComparer);
				MeasurementComparer.Serialize(node);
				node.PopNode();
			}

			if (AmsID != AmsID.Empty)
				AmsID.Serialize(node, "AmsID");
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "MultiType":
					// Nodes below version 7.4 store the mode as a string and are mapped through
					// DataBindingConverter; newer nodes hold the enum directly.
					if (node.Version < Version74)
						_MultiType = DataBindingConverter.ConvertOldMultiType(node.ReadStringElement());
					else
						_MultiType = node.ReadEnumElement<MultiCharacteristicType>();
					return true;
				case "ReferencedPage":
					// ReferencedPage, IsGeneric, InspectionPlanFilter and the comparers are read
					// through their public setters and can raise Changed. MultiType,
					// CheckedDataNames, PlotDataFilters and AmsID are written directly without an
					// event.
					ReferencedPage = PageID.Deserialize(node);
					return true;
				case "IsGeneric":
					IsGeneric = node.ReadBooleanElement();
					return true;
				case "CheckedDN":
				{
					var dataNames = new List<DataName>();
					foreach (var subNode in node.ReadNodes())
					{
						// The stored type string picks the handling. The root-part type maps to
						// the shared RootPartDataName, UUID-based names are dropped, and others
						// are kept only if their Entity is not null.
						var type = subNode.ReadTypeString("Type");
						switch (type)
						{
							case "Framework:Zenlelio.WELVIREL.NGPS.Data.DataBinding+InternalRootPartDataName":
								dataNames.Add(RootPartDataName);
								break;
							case "DataProvider:Zenlelio.WELVIREL.NGPS.Data.UuidBasedDataName":
								break;
							default:
							{
								var dataName = DataName.Deserialize(subNode);

								if (dataName.Entity == null)
									break;

								dataNames.Add(dataName);
								break;
							}
						}
					}
					// Replaces any earlier names entirely instead of appending to them.
					CheckedDataNames = dataNames.ToArray();
				}
					return true;
				case "MultiCharacteristicFilter":
				{
					// A single filter element becomes a one-element PlotDataFilters array,
					// replacing any filters read earlier.
					var filter = (IPlotDataFilter)node.CreateObjectFromTypeInfo();
					node.Deserialize(filter);
					if (filter != null)
						Details.PlotDataFilters = new IPlotDataFilter[] { filter };
					return true;
				}
				case "InspectionPlanFilter":
					InspectionPlanFilter = (Filter)node.CreateObjectFromTypeInfo();
					node.Deserialize(InspectionPlanFilter);
					return true;
				// Both element names are read identically. Entries whose type info yields no
				// object are skipped, and the remaining ones replace the current filter list.
				case "CharacteristicFilters":
				case "PlotDataFilters":
				{
					var filters = new List<IPlotDataFilter>();
					foreach (IReadableNode subNode in node.ReadNodes())
					{
						var filter = (IPlotDataFilter)subNode.CreateObjectFromTypeInfo();
						if (filter == null)
							continue;

						subNode.Deserialize(filter);
						filters.Add(filter);
					}
					Details.PlotDataFilters = filters.ToArray();
				}
					return true;
				case "InspectionPlanComparer":
					// This comparer is always created as a concrete InspectionPlanEntityComparer,
					// unlike the other comparers, which are built from stored type info.
					InspectionPlanComparer = new InspectionPlanEntityComparer();
					node.Deserialize(InspectionPlanComparer);
					return true;
				case "CharacteristicComparer":
					CharacteristicComparer = (MultiCharacteristicComparer) node.CreateObjectFromTypeInfo();
					node.Deserialize(CharacteristicComparer);
					return true;
				case "MeasurementComparer":
					MeasurementComparer = (MeasurementComparer) node.CreateObjectFromTypeInfo();
					node.Deserialize(MeasurementComparer);
					return true;
				case "AmsID":
				// Both element names fill the same AmsID.
				case "AmsDescriptionID":
					Details.AmsID = AmsID.Deserialize(node);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Only the mode and, if details exist, IsGeneric, AmsID and ReferencedPage are reset here;
		/// the resets use the setters and may raise Changed. Checked names, filters and comparers
		/// are left until their nodes overwrite them.
		/// </summary>
		public void BeginDeserialization(Version version)
		{
			_MultiType = MultiCharacteristicType.SelectedOnly;
			if (_Details != null)
			{
				IsGeneric = false;
				AmsID = AmsID.Empty;
				ReferencedPage = null;
			}
		}

		public void EndDeserialization(Version version)
		{
			// Drops any read names when the final mode does not use them, so they cannot affect
			// IsEmpty or IsSingle.
			if (MultiType.WantsDataName() == false)
				CheckedDataNames = EmptyDataNames;
		}
		#endregion
	}
}
