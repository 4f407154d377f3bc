/*
 * Edits the border style of one or more selected items through four sub-editors for color, dash
 * style, width and border type. Each sub-editor reads its component from every value in
 * Model.Values and writes back through UpdateStyle, which rebuilds each BorderStyle with only that
 * component replaced. Copy and paste commands use the clipboard helper, and the preview shows a
 * mixed-values marker, a no-border text or the border itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	#region #using Directives

	using ColorMvvmConnector = UniversalPropertyConnector<Color, BorderStyle>;
	using DashStyleMvvmConnector = UniversalPropertyConnector<DashStyle, BorderStyle>;
	using WidthMvvmConnector = UniversalPropertyConnector<double, BorderStyle>;
	using BorderTypeMvvmConnector = UniversalPropertyConnector<BorderType, BorderStyle>;

	#endregion

	public class BorderStylePropertyViewModel : PropertyViewModelBase<BorderStyle>, IPreviewable
	{
		#region constructors and destructor

		public BorderStylePropertyViewModel(IPropertyConnector<BorderStyle> model, IPropertyMetadata metadata = null) : base(model, metadata)
		{
			// Width is shown in millimetres or points depending on UnitValue.PrintAsMm; with
			// DecimalPrecision 2 in the points case the format reads "0.## pt" and the step is
			// 0.05. The 2.835271 factor applies only in the points case, 1.0 otherwise.
			var widthMetadata = new NumericPropertyMetadataAttribute
			{
				Format = "0." + new string('#', UnitValue.DecimalPrecision) + " " + (UnitValue.PrintAsMm ? UnitValue.MmString : "pt"),
				Step = UnitValue.PrintAsMm ? 0.1 : 0.05,
				Factor = UnitValue.PrintAsMm ? 1.0 : 2.835271
			};

			// Each connector's getter yields one component per selected value so the editor can
			// detect mixed values, and its setter changes only that component across all values.
			var colorProperty = new ColorPropertyViewModel(new ColorMvvmConnector(
				_ => Model.Values.Select(borderStyle => borderStyle.Pen.Color),
				(_, value) =>
				{
					UpdateStyle(color: value);
				},
				Model));

			var dashStyleProperty = new DashStylePropertyViewModel(new DashStyleMvvmConnector(
				_ => Model.Values.Select(borderStyle => borderStyle.Pen.DashStyle),
				(_, value) =>
				{
					UpdateStyle(dashStyle: value);
				},
				Model));

			var widthProperty = new NumericValuePropertyViewModel(new WidthMvvmConnector(
				_ => Model.Values.Select(borderStyle => borderStyle.Pen.Width),
				(_, value) =>
				{
					UpdateStyle(width: value);
				},
				Model), metadata: widthMetadata);

			var borderTypeProperty = new EnumPropertyViewModel(new BorderTypeMvvmConnector(
				_ => Model.Values.Select(borderStyle => borderStyle.Type),
				(_, value) =>
				{
					UpdateStyle(borderType: value);
				},
				Model), metadata: BorderTypeMetadata);

			ColorEditor = new EditorViewModel(colorProperty, ResourceHelper.Get<PenStyle>("Prop.Color"), ResourceHelper.Get<PenStyle>("Color"));
			DashStyleEditor = new EditorViewModel(dashStyleProperty, ResourceHelper.Get<PenStyle>("Prop.DashStyle"), ResourceHelper.Get<PenStyle>("DashStyle"));
			SizeEditor = new EditorViewModel(widthProperty, ResourceHelper.Get<PenStyle>("Prop.Width"), ResourceHelper.Get<PenStyle>("Width"));
			BorderTypeEditor = new EditorViewModel(borderTypeProperty, ResourceHelper.Get<BorderStylePropertyViewModel>("Prop.BorderType"), ResourceHelper.Get<BorderStylePropertyViewModel>("BorderType"));

			Refresh();
		}

		/// <summary>
		/// Order fixes the sequence in which border types are offered, from All to None.
		/// </summary>
		private static readonly EnumPropertyMetadataAttribute BorderTypeMetadata = new EnumPropertyMetadataAttribute
		{
			ResourceType = typeof(BorderStylePropertyViewModel),
			ShowText = false,
			UseExtendedMode = true,
			Order = new object[] {BorderType.All, BorderType.Left, BorderType.Top, BorderType.Right, BorderType.Bottom, BorderType.None}
		};
		#endregion

		#region properties

		public EditorViewModel ColorEditor { get; }

		public EditorViewModel DashStyleEditor { get; }

		public EditorViewModel SizeEditor { get; }

		public EditorViewModel BorderTypeEditor { get; }

		#endregion

		#region methods

		/// <summary>
		/// Copy is allowed only when every selected value is the same; with performExecute true it
		/// also stores that single value on the clipboard.
		/// </summary>
		private bool CanCopy(bool performExecute)
		{
			bool canCopy = !HasDifferentValues;

			if (canCopy && performExecute)
			{
				SerializableClipboardHelper.Store(Model.Value);
			}

			return canCopy;
		}

		/// <summary>
		/// Paste is enabled when the clipboard holds a color, pen style or border style; on execute
		/// the first one found, in the order border style, pen style, color, is applied.
		/// </summary>
		private bool CanPaste(bool performExecute)
		{
			bool canPaste = SerializableClipboardHelper.HasDataForFormats(SerializableClipboardHelper.Formats.Color, SerializableClipboardHelper.Formats.PenStyle, SerializableClipboardHelper.Formats.BorderStyle);

			if (canPaste && performExecute)
			{
				var borderStyle = SerializableClipboardHelper.GetBorderStyle();
				if (borderStyle != null)
				{
					Model.Value = borderStyle;
					return canPaste;
				}

				var penStyle = SerializableClipboardHelper.GetPenStyle();
				if (penStyle != null)
				{
					// A pen style replaces color, width and dash style but keeps each value's own
					// border type.
					UpdateStyle(color: penStyle.Color, width: penStyle.Width, dashStyle: penStyle.DashStyle);
					return canPaste;
				}

				var color = SerializableClipboardHelper.GetColor();
				if (color.HasValue)
				{
					UpdateStyle(color: color);
				}
			}

			return canPaste;
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(CommandInfo.Rules.CanExecuteOnDifferentValues, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.DefaultCanExecute, CanPaste));
		}

		protected override void RefreshRequested()
		{
			// HasOneDistinctValue yields the common value only when all values match, and that
			// value then picks the preview.
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var borderStyle);
			if (HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
				return;
			}

			if (borderStyle.Type == BorderType.None)
			{
				Preview = new PreviewModel(ResourceHelper.Get<BorderStylePropertyViewModel>("NoBorder"));
				return;
			}

			Preview = new BorderStylePreviewModel(borderStyle, this);
		}

		protected override bool FilteringRequested(string filter)
		{
			return CheckForFilter(filter, ColorEditor, DashStyleEditor, SizeEditor, BorderTypeEditor, Preview);
		}

		/// <summary>
		/// Every argument left null keeps the existing component of each value. Example: width 2
		/// applied to two selected styles, one red and one blue, yields two styles of width 2 that
		/// stay red and blue. Assigning Model.Values replaces the whole collection at once.
		/// </summary>
		private void UpdateStyle(Color? color = null, double? width = null, DashStyle? dashStyle = null, BorderType? borderType = null)
		{
			Model.Values = Model.Values.Select(borderStyle => new BorderStyle(
				borderType ?? borderStyle.Type,
				new PenStyle(color ?? borderStyle.Pen.Color, width ?? borderStyle.Pen.Width, dashStyle ?? borderStyle.Pen.DashStyle)));
		}

		#endregion

		public IPreviewModel Preview
		{
			get => _Preview;
			private set => Set(ref _Preview, value);
		}
		private IPreviewModel _Preview;
	}
}
