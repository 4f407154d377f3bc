using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// A table of data entries. The user designs a header row, a group row and a data row; when the
	/// table is prepared, a subclass hands its entries to <see cref="GenerateTableItems"/>, which
	/// lists a copy of the data row for every entry (and a copy of the group row before every group),
	/// one below the other. Without entries, and while designing, the designed rows are shown.
	/// </summary>
	public abstract class TableElement : Container
	{
		private readonly ILayoutProvider _LayoutProvider;
		private readonly IElementResolver _ElementResolver;
		private readonly ElementCollection _GeneratedRows;
		private TableHeaderDataBinding _TableHeaderDataBinding;
		private bool _IsGroupingEnabled;
		private bool _RepeatGroups;

		protected TableElement(ILayoutProvider layoutProvider, IElementResolver elementResolver, IDataBindingService dataBindingService)
			: base(layoutProvider, new UnitSize(120.0, 3 * TableRow.DefaultHeight.AsMm, PageUnit.Mm))
		{
			_LayoutProvider = layoutProvider ?? throw new ArgumentNullException(nameof(layoutProvider));
			_ElementResolver = elementResolver ?? throw new ArgumentNullException(nameof(elementResolver));
			DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_GeneratedRows = new ElementCollection(this);

			base.Children.Add(CreateRow(TableItemType.Header));
			base.Children.Add(CreateRow(TableItemType.Group));
			base.Children.Add(CreateRow(TableItemType.DataRow));
			ArrangeRows(base.Children);
		}

		protected IDataBindingService DataBindingService { get; }

		/// <summary>
		/// The generated rows once the table holds entries; the designed rows otherwise.
		/// </summary>
		[Browsable(false)]
		public override ElementCollection Children => _GeneratedRows.Count > 0 ? _GeneratedRows : base.Children;

		[I18NName("Prop.TableHeaderDataBinding", typeof(TableElement))]
		[I18NDescription("TableHeaderDataBinding", typeof(TableElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public TableHeaderDataBinding TableHeaderDataBinding
		{
			get => _TableHeaderDataBinding;
			set => Set(ref _TableHeaderDataBinding, value);
		}

		[I18NName("Prop.IsGroupingEnabled", typeof(TableElement))]
		[I18NDescription("IsGroupingEnabled", typeof(TableElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool IsGroupingEnabled
		{
			get => _IsGroupingEnabled;
			set => Set(ref _IsGroupingEnabled, value);
		}

		/// <summary>
		/// Repeats the header row above every group.
		/// </summary>
		[I18NName("Prop.RepeatGroups", typeof(TableElement))]
		[I18NDescription("RepeatGroups", typeof(TableElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool RepeatGroups
		{
			get => _RepeatGroups;
			set => Set(ref _RepeatGroups, value);
		}

		public override void Prepare()
		{
			base.Prepare();
			PrepareInternal();
		}

		/// <summary>
		/// Collects the entries of the table and passes them to <see cref="GenerateTableItems"/>.
		/// </summary>
		protected virtual void PrepareInternal()
		{
		}

		/// <summary>
		/// Replaces the generated rows by rows for the given entries; null removes them, so the
		/// designed rows show again.
		/// </summary>
		protected void GenerateTableItems(TableData data)
		{
			_GeneratedRows.Clear();

			var templates = base.Children.OfType<TableRow>().ToArray();
			foreach (var template in templates)
			{
				template.HeaderEntries = data?.Entries;
			}

			// While designing, the designed rows stay in place so that they can be edited.
			if (data == null || data.Entries.Count == 0 || DesignMode)
			{
				OnChanged(nameof(Children));
				return;
			}

			var header = templates.FirstOrDefault(r => r.Type == TableItemType.Header);
			var group = templates.FirstOrDefault(r => r.Type == TableItemType.Group);
			var dataRow = templates.FirstOrDefault(r => r.Type == TableItemType.DataRow);

			var rows = new List<TableRow>();
			if (data.IsGrouped && IsGroupingEnabled)
			{
				bool first = true;
				foreach (var dataGroup in data.Groups)
				{
					if (first || RepeatGroups)
						AddRow(rows, header, data.Entries, null, null);
					AddRow(rows, group, data.Entries, dataGroup.Entries, null);
					foreach (var entry in dataGroup.Entries)
						AddRow(rows, dataRow, null, null, entry);
					first = false;
				}
			}
			else
			{
				AddRow(rows, header, data.Entries, null, null);
				foreach (var entry in data.Entries)
					AddRow(rows, dataRow, null, null, entry);
			}

			ArrangeRows(rows);
			_GeneratedRows.AddRange(rows);
			OnChanged(nameof(Children));
		}

		public override void Clear()
		{
			base.Clear();
			_GeneratedRows.Clear();
		}

		/// <summary>
		/// Only the designed rows are written; generated rows are built again from the data.
		/// </summary>
		protected override void SerializeChildren(IWritableNode node, IEnumerable<Element> children)
		{
			base.SerializeChildren(node, base.Children);
		}

		public override void BeginDeserialization(Version version)
		{
			_GeneratedRows.Clear();
			base.BeginDeserialization(version);
		}

		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			propertyDescriptors.Add(new PropertyDescriptor(PropertyDescriptor.GroupName("Header"))
			{
				Name = ResourceHelper.Get<TableElement>("Prop.Header"),
				Description = ResourceHelper.Get<TableElement>("Header"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute(nameof(TableHeaderDataBinding))
				{
					CollapseChildrenByDefault = false,
					SortChildren = false
				}
			});

			propertyDescriptors.Add(new PropertyDescriptor(PropertyDescriptor.GroupName(nameof(IsGroupingEnabled)))
			{
				Name = ResourceHelper.Get<TableElement>("Prop.IsGroupingEnabled"),
				Description = ResourceHelper.Get<TableElement>("IsGroupingEnabled"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute(nameof(IsGroupingEnabled), nameof(RepeatGroups))
				{
					GroupProperty = nameof(IsGroupingEnabled),
					CollapseChildrenByDefault = false,
					SortChildren = false
				}
			});

			propertyDescriptors[nameof(RepeatGroups)].IsVisible = IsGroupingEnabled;
		}

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.WriteEnumElement(nameof(TableHeaderDataBinding), TableHeaderDataBinding);
			node.WriteBooleanElement(nameof(IsGroupingEnabled), IsGroupingEnabled);
			node.WriteBooleanElement(nameof(RepeatGroups), RepeatGroups);
		}

		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
				return true;

			switch (node.Name)
			{
				case nameof(TableHeaderDataBinding):
					_TableHeaderDataBinding = node.ReadEnumElement<TableHeaderDataBinding>();
					return true;
				case nameof(IsGroupingEnabled):
					_IsGroupingEnabled = node.ReadBooleanElement();
					return true;
				case nameof(RepeatGroups):
					_RepeatGroups = node.ReadBooleanElement();
					return true;
				default:
					return false;
			}
		}

		private TableRow CreateRow(TableItemType type)
		{
			var row = new TableRow(_LayoutProvider) { Type = type };
			row.Transform.Size = new UnitSize(Transform.Size.Width.AsMm, TableRow.DefaultHeight.AsMm, PageUnit.Mm);
			return row;
		}

		/// <summary>
		/// A missing template row adds nothing. The copy is a new instance of the template, made
		/// through the element resolver.
		/// </summary>
		private void AddRow(List<TableRow> rows, TableRow template, IReadOnlyList<TableDataEntry> headerEntries, IReadOnlyList<TableDataEntry> groupEntries, TableDataEntry entry)
		{
			if (template == null)
				return;

			var row = InMemorySnapshot.Clone(template, _ElementResolver);
			row.Type = entry != null ? TableItemType.DataEntry : template.Type;
			row.HeaderEntries = headerEntries;
			row.GroupEntries = groupEntries;
			row.TableDataEntry = entry;
			rows.Add(row);
		}

		/// <summary>
		/// Places the rows one below the other, from the top of the table.
		/// </summary>
		private static void ArrangeRows(IEnumerable<Element> rows)
		{
			double top = 0.0;
			foreach (var row in rows)
			{
				row.Transform.Location = new UnitPoint(0.0, top, PageUnit.Mm);
				top += row.Transform.Size.Height.AsMm;
			}
		}
	}
}
