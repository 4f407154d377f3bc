using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// One row of a <see cref="TableElement"/>: a container whose elements show the entries the row
	/// stands for.
	/// </summary>
	public class TableRow : Container
	{
		/// <summary>
		/// The height a new row gets.
		/// </summary>
		public static readonly UnitValue DefaultHeight = new UnitValue(8.0, PageUnit.Mm);

		private TableItemType _Type;

		public TableRow(ILayoutProvider layoutProvider)
			: base(layoutProvider, new UnitSize(60.0, DefaultHeight.AsMm, PageUnit.Mm))
		{
		}

		/// <summary>
		/// The table the row belongs to.
		/// </summary>
		[Browsable(false)]
		public TableElement Table => Parent as TableElement;

		[Browsable(false)]
		public TableItemType Type
		{
			get => _Type;
			set => Set(ref _Type, value);
		}

		/// <summary>
		/// All entries of the table; set on header rows and data row templates.
		/// </summary>
		[Browsable(false)]
		public IReadOnlyList<TableDataEntry> HeaderEntries { get; internal set; }

		/// <summary>
		/// The entries of the group; set on group rows.
		/// </summary>
		[Browsable(false)]
		public IReadOnlyList<TableDataEntry> GroupEntries { get; internal set; }

		/// <summary>
		/// The one entry of a data entry row.
		/// </summary>
		[Browsable(false)]
		public TableDataEntry TableDataEntry { get; internal set; }

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);
			node.WriteEnumElement(nameof(Type), Type);
		}

		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
				return true;

			if (node.Name == nameof(Type))
			{
				_Type = node.ReadEnumElement<TableItemType>();
				return true;
			}

			return false;
		}
	}
}
