/*
 * Shows the result of a formula text as a report label. The system expression engine evaluates the
 * text, the result is converted and formatted into a display string, and the string is drawn with
 * optional auto sizing, outline, vertical orientation and conditional styling. UpdateValue runs
 * through DoUpdateData or lazily from the Value getter: it stores the raw result, derives the
 * display string and the conditional format, and re-runs auto sizing when the result changed.
 * Render sets a Rendering flag around the base render, so Font, BackgroundBrush and
 * BackgroundStyle return conditional values only while drawing. Formulas calling Value or Values
 * with a label name link labels together, which drives drag-and-drop formula building and cycle
 * checks. Serialize writes only non-default settings; BeginDeserialization restores those defaults
 * before Deserialize reads nodes and EndDeserialization supplies a missing formatter.
 */
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.Plot;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using SystemVarCollection = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarCollection;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Evaluation state lives in _CalculatedData, _Value, _ValueInitialized and _ResultFormat,
	/// while boolean options and the transient Rendering marker share the _Flags bit set.
	/// </summary>
	[I18NTooltip("Tooltip", typeof(LabelElement))]
	[I18NDescription("Description", typeof(LabelElement))]
	[Icon(typeof(LabelElement))]
	[ToolboxVisible(true)]
	[Floaty(typeof(LabelElementFloatyView), typeof(LabelElementFloatyViewModel))]
	[PopupMenu(typeof(LabelPopupMenu), false, Position = 90, Separator = false)]
	[PopupMenu(typeof(SystemVariablePopupMenu), false, Position = 95, Separator = false, TopMostPopup = true)]
	[DataBindingCondition(MultiCharacteristicType.SelectedOnly, true)]
	[RuntimeModifier((typeof(RuntimeModifiers.ViewModels.AdvancedStatisticsViewModel)))]
	[TooltipHandler(typeof(LabelElementTooltipProvider))]
	[Gallery(typeof (SystemVariablesGalleryProvider))]
	public class LabelElement : Element, IConnectableLabelElement, ILabelElement, IErrorTooltipProvider, IWritableSystemVarConnectedElement, ISystemVarConnectedElement, IDragDropTargetElement, IConnectedElementsProvider
	{
		/// <summary>
		/// Documents older than this version get their multi-characteristic binding switched to
		/// SelectedOnly in EndDeserialization.
		/// </summary>
		private static readonly Version Version38 = new Version(3, 8);
		/// <summary>
		/// Shared by all labels and accessed only under lock in GetFormattedTextDrawing; it holds
		/// frozen drawings of short texts keyed by the text plus every layout input, so identical
		/// labels reuse one drawing.
		/// </summary>
		private static readonly LruCache<TextCacheKey, Drawing> CachedTexts = new LruCache<TextCacheKey, Drawing>(400, 500, true);

		/// <summary>
		/// Palette handed to LabelModificationHelper in InitializeModificationHelper.
		/// </summary>
		public static System.Windows.Media.Color[] HighlightingColors { get; } =
		{
			System.Windows.Media.Color.FromRgb(0x32, 0x6a, 0xc7),
			System.Windows.Media.Color.FromRgb(0xc0, 0x35, 0x3E),
			System.Windows.Media.Color.FromRgb(0x81, 0x57, 0xB7),
			System.Windows.Media.Color.FromRgb(0x00, 0x7C, 0x20),
			System.Windows.Media.Color.FromRgb(0xB0, 0x3E, 0x84),
			System.Windows.Media.Color.FromRgb(0xB6, 0x49, 0x00),
			System.Windows.Media.Color.FromRgb(0x26, 0x73, 0x92),
		};

		/// <summary>
		/// Required services, checked for null in the constructor; the same four are passed to the
		/// temporary label built during AutoSizeLabel sizing.
		/// </summary>
		private readonly Data.Qdb.InspectionPlanService.IInspectionPlanService _InspectionPlanService;
		private readonly IDataBindingService _DataBindingService;
		private readonly IElementStyleProvider _ElementStyleProvider;
		private readonly ILabelDataConditionResolver _LabelDataConditionResolver;

		/// <summary>
		/// One constant with several roles: the default text, the serialized node name of the text,
		/// the OnChanged key the Text setter uses to trigger auto sizing, the prefix of generated
		/// label names such as Text1, and a property descriptor key.
		/// </summary>
		private const string DefaultText = "Text";
		/// <summary>
		/// Attribute keys read from the bound entities' common parent in GenerateFormatEnvironment
		/// to supply default decimal precision and unit.
		/// </summary>
		private const ushort DecimalPrecisionAttributeKey = 2022;
		private const ushort UnitSymbolAttributeKey = 2142;

		private BackgroundStyle _BackgroundStyle = new DefaultBackgroundStyle();
		private ElementBackgroundStyle _ElementBackgroundStyle;
		/// <summary>
		/// Raw result of the last evaluation. Unset means not evaluated since the last reset, text
		/// change or formatter change, so the next UpdateValue always counts as a change.
		/// </summary>
		private SingleDataContainer _CalculatedData = SingleDataContainer.Unset;
		/// <summary>
		/// Word wrap starts on; the Rendering bit is set only while Render or the NeedBorder getter
		/// is running.
		/// </summary>
		private LabelFlags _Flags = LabelFlags.WordWrap;
		private FontStyle _Font = FontStyle.DefaultFontStyle;
		private LabelDataFormatter _LabelDataFormatter;
		private LabelSizeMode _LabelSizeMode;
		private Padding _Padding = Padding.Empty;
		private StringOrientation _StringOrientation = StringOrientation.Horizontal;
		private System.Drawing.ContentAlignment _TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
		/// <summary>
		/// _Value holds the formatted display string, while _CalculatedData keeps the raw result it
		/// came from.
		/// </summary>
		private string _Text;
		private string _Value = "";
		private string _Name = string.Empty;
		/// <summary>
		/// Conditional style produced by Formatter.ApplyStyle; it stays null until a successful
		/// evaluation and is cleared whenever the formatter changes or the value is reformatted.
		/// </summary>
		private ConditionTargetFormat _ResultFormat;
		private bool _ValueInitialized;
		/// <summary>
		/// Set while EvaluateContent runs, so a formula that ends up evaluating this label again is
		/// detected as circular.
		/// </summary>
		private bool _IsEvaluating;

		/// <summary>
		/// Starts with the default text and a 15 x 5 mm size.
		/// </summary>
		public LabelElement(Data.Qdb.InspectionPlanService.IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IElementStyleProvider elementStyleProvider, ILabelDataConditionResolver labelDataConditionResolver)
			: this(inspectionPlanService, dataBindingService, elementStyleProvider, labelDataConditionResolver, DefaultText, new UnitSize(15, 5, PageUnit.Mm))
		{
		}
		/// <summary>
		/// Derived labels can choose their own initial text, size and allowed transformations; the
		/// formatter always starts as DefaultLabelDataFormatter.
		/// </summary>
		protected LabelElement(Data.Qdb.InspectionPlanService.IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IElementStyleProvider elementStyleProvider, ILabelDataConditionResolver labelDataConditionResolver, string initialText, UnitSize initialSize, AllowedTransformation allowedTransform = AllowedTransformation.Size | AllowedTransformation.Location | AllowedTransformation.Rotation | AllowedTransformation.Shear)
			: base(initialSize, allowedTransform)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_ElementStyleProvider = elementStyleProvider ?? throw new ArgumentNullException(nameof(elementStyleProvider));
			_LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException(nameof(labelDataConditionResolver));
			_Text = initialText;
			_LabelDataFormatter = new DefaultLabelDataFormatter();
		}

		[Browsable(false)]
		public override MeasurementDataType RequestedMeasurementDataOnUpdate
		{
			// Requests the richer of the measurement data types needed by the background style and
			// by the base element.
			get { return MeasurementDataTypeHelper.GetHighestValue(BackgroundStyle.UpdateRequestMeasurementDataType, base.RequestedMeasurementDataOnUpdate); }
		}

		public override string Description
		{
			get { return Text ?? ""; }
		}

		public override bool NeedBorder
		{
			get
			{
				// Reading Value first forces a pending evaluation, so HasError,
				// HasCircularReference and _CalculatedData are current for the checks below.
				var value = Value;
				if (HasError || HasCircularReference)
					return false;

				// With no data or only whitespace, a border is needed only when there is also no
				// variable description to show in its place.
				if (!_CalculatedData.HasData || (_CalculatedData.Value is string text && string.IsNullOrWhiteSpace(text)))
					return string.IsNullOrWhiteSpace(GetDescriptionText());

				// Font and background are read with the Rendering flag set so conditional styles
				// count; for example a value of "5" with a fully transparent font and a white
				// background still needs a border.
				SetFlag(LabelFlags.Rendering, true);
				var font = Font;
				var background = BackgroundBrush;
				SetFlag(LabelFlags.Rendering, false);

				var hasVisibleText = !string.IsNullOrWhiteSpace(value) && font.Color.A > 0;
				var hasVisibleBackground = background != null && !background.IsSolidTransparentBrush() && !background.IsSolidWhiteBrush();

				return !(hasVisibleText || hasVisibleBackground);
			}
		}

		private bool GetFlag(LabelFlags flags)
		{
			// True only when every bit in flags is set; passing a combined mask requires all of
			// its bits.
			return (_Flags & flags) == flags;
		}

		private void SetFlag(LabelFlags flags, bool doSet)
		{
			_Flags = doSet ? _Flags | flags : _Flags & ~flags;
		}

		[Style(false)]
		[I18NName("Prop.Name", typeof(LabelElement))]
		[I18NDescription("Name", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(ElementNamePropertyViewModel))]
		public string Name
		{
			get { return _Name; }
			set { Set(ref _Name, value); }
		}

		[Style(false)]
		[I18NName("Prop.BackgroundStyle", typeof(LabelElement))]
		[I18NDescription("BackgroundStyle", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[ConditionalStyle]
		public BackgroundStyle BackgroundStyle
		{
			get
			{
				// The conditional style replaces the stored one only while rendering and only when
				// the formatter's result lists BackgroundStyle; a null stored style, as left by
				// BeginDeserialization, reads as a new default style.
				var conditionalBg = _ResultFormat?.Properties.Contains(nameof(BackgroundStyle)) ?? false;
				if (GetFlag(LabelFlags.Rendering) && conditionalBg)
					return _ResultFormat.ResultingBackgroundStyle;
				return _BackgroundStyle ?? new DefaultBackgroundStyle();
			}
			set
			{
				// Ignore assignments of the same style.
				if (ReferenceEquals(value, BackgroundStyle))
					return;

				// Default styles become a fresh instance; any other style is stored through Clone,
				// and a picture style passed in gets image scaling switched on.
				if (value is DefaultBackgroundStyle)
				{
					_BackgroundStyle = new DefaultBackgroundStyle();
				}
				else
				{
					_BackgroundStyle = value.Clone<BackgroundStyle>(null);
					(value as PictureBackgroundStyle)?.With(s => s.ScaleImage = true);
				}

				// The cached element style was built from the previous style, so it is dropped and
				// rebuilt on the next background render.
				ResetElementBackgroundStyle();

				OnChanged();
			}

		}

		[Style(false)]
		[I18NName("Prop.Formatter", typeof(LabelElement))]
		[I18NDescription("Formatter", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(CanCollapseChildren = false)]
		public LabelDataFormatter Formatter
		{
			get { return _LabelDataFormatter; }
			set
			{
				// No equality check here: every assignment discards the conditional result and the
				// calculated data, so the next UpdateValue sees a change and formats again.
				_ResultFormat = null;
				_LabelDataFormatter = value;
				_CalculatedData = SingleDataContainer.Unset;
				OnChanged();
			}
		}

		/// <summary>
		/// Raised at the end of every UpdateValue, whether or not the result changed.
		/// </summary>
		public event EventHandler ValueUpdated;

		[Browsable(false)]
		public string Value
		{
			get
			{
				// Need to check if the value is uninitialized. This is the result of a hefty checkin, which did not initialize the value.
				if (!_ValueInitialized)
					UpdateValue();

				// The formatted display string; CalculatedValue exposes the raw result behind it.
				return _Value;
			}
		}

		[Style(false)]
		[ConditionalStyle]
		[I18NName("Prop.Font", typeof(LabelElement))]
		[I18NDescription("Font", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle Font
		{
			get
			{
				// Same rule as BackgroundStyle: the conditional font applies only during rendering
				// and only when the formatter's result lists Font.
				var conditionalFont = _ResultFormat?.Properties.Contains(nameof(Font)) ?? false;
				if (GetFlag(LabelFlags.Rendering) && conditionalFont)
					return _ResultFormat.ResultingFont;
				return _Font;
			}
			set { Set(ref _Font, value); }
		}

		[ConditionalStyle]
		public override BrushStyle BackgroundBrush
		{
			// The conditional background brush applies only during rendering and only when the
			// formatter's result lists BackgroundBrush.
			get
			{
				var conditionalFont = _ResultFormat?.Properties.Contains(nameof(BackgroundBrush)) ?? false;
				if (GetFlag(LabelFlags.Rendering) && conditionalFont)
					return _ResultFormat.ResultingBackground;
				return base.BackgroundBrush;
			}
			set { base.BackgroundBrush = value; }
		}

		[I18NName("Prop.Text", typeof(LabelElement))]
		[I18NDescription("Text", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
		public virtual string Text
		{
			get { return _Text; }
			set
			{
				// Null and unchanged text are ignored. New text clears the calculated data but
				// does not evaluate it; OnChanged under DefaultText triggers ApplyAutoSize, which
				// reads Value and so evaluates on demand.
				if (value == null || value == _Text)
					return;

				_Text = value;
				_CalculatedData = SingleDataContainer.Unset;
				OnChanged(DefaultText);
			}
		}

		[Style(false)]
		[I18NName("Prop.TextAlignment", typeof(LabelElement))]
		[I18NDescription("TextAlignment", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty()]
		public System.Drawing.ContentAlignment TextAlignment
		{
			get { return _TextAlignment; }
			set { Set(ref _TextAlignment, value); }
		}

		[Style(false)]
		[I18NName("Prop.TextOrientation", typeof(LabelElement))]
		[I18NDescription("TextOrientation", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[DefaultValue(StringOrientation.Horizontal)]
		[EditorProperty]
		[EnumPropertyMetadata(ResourceType = typeof(StringOrientation), Default = StringOrientation.Horizontal)]
		public StringOrientation TextOrientation
		{
			get { return _StringOrientation; }
			set { Set(ref _StringOrientation, value); }
		}

		[Style(false)]
		[I18NName("Prop.AutoSizeMode", typeof(LabelElement))]
		[I18NDescription("AutoSizeMode", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[EnumPropertyMetadata(ResourceType = typeof(LabelSizeMode), Default = LabelSizeMode.None)]
		public LabelSizeMode AutoSizeMode
		{
			get { return _LabelSizeMode; }
			set
			{
				// Set returns false for an unchanged value, so the ellipsis option is left alone
				// in that case.
				if (!Set(ref _LabelSizeMode, value))
					return;

				// Adjusting the label size mode may automatically clear EllipsisAlignmentMiddle.
				if (_LabelSizeMode != LabelSizeMode.None)
					EllipsisAlignmentMiddle = false;
			}
		}

		[Style(false)]
		[I18NName("Prop.WordWrap", typeof(LabelElement))]
		[I18NDescription("WordWrap", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[DefaultValue(true)]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool WordWrap
		{
			get { return GetFlag(LabelFlags.WordWrap); }
			set
			{
				if (value == GetFlag(LabelFlags.WordWrap))
					return;

				SetFlag(LabelFlags.WordWrap, value);
				OnChanged();

				// Keeps the rule that middle ellipsis requires word wrap.
				if (WordWrap == false)
					EllipsisAlignmentMiddle = false;
			}
		}

		[Style(false)]
		[I18NName("Prop.EllipsisAlignmentMiddle", typeof(LabelElement))]
		[I18NDescription("EllipsisAlignmentMiddle", typeof(LabelElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[DefaultValue(true)]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = false)]
		public bool EllipsisAlignmentMiddle
		{
			get { return GetFlag(LabelFlags.EllipsisAlignmentMiddle); }
			set
			{
				if (value == GetFlag(LabelFlags.EllipsisAlignmentMiddle))
					return;

				SetFlag(LabelFlags.EllipsisAlignmentMiddle, value);
				OnChanged();

				// Middle ellipsis forces word wrap on and auto sizing off. The nested setters end
				// because each one returns early when its value is already set.
				if (value)
				{
					WordWrap = true;
					AutoSizeMode = LabelSizeMode.None;
				}
			}
		}

		[Style(false)]
		[I18NName("Prop.OutlineText", typeof(LabelElement))]
		[I18NDescription("OutlineText", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[DefaultValue(false)]
		[EditorProperty]
		[PropertyMetadata(Default = false)]
		public bool OutlineText
		{
			get { return GetFlag(LabelFlags.OutlineText); }
			set
			{
				if (GetFlag(LabelFlags.OutlineText) == value)
					return;

				SetFlag(LabelFlags.OutlineText, value);
				OnChanged();
			}
		}

		[Style(false)]
		[I18NName("Prop.Padding", typeof(LabelElement))]
		[I18NDescription("Padding", typeof(LabelElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Padding Padding
		{
			get { return _Padding; }
			// Null is stored as Padding.Empty, so later Padding.Horizontal and Padding.Left reads
			// never see null.
			set { Set(ref _Padding, value ?? Padding.Empty); }
		}

		[Browsable(false)]
		public override ConnectionPointCollection ConnectionPoints
		{
			// Labels use the element's default connection points rather than defining their own.
			get { return DefaultConnectionPointsCollection; }
		}

		protected override void RenderBackground(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// The base background is drawn first; a non-default background style is then updated
			// for this label and drawn on top.
			base.RenderBackground(dc, renderOptions);

			var style = GetElementBackgroundStyle();
			if (style != null && !(BackgroundStyle is DefaultBackgroundStyle))
			{
				style.Update(this);
				style.Render(this, dc, renderOptions);
			}
		}

		protected override void DoUpdateData()
		{
			// A data refresh re-evaluates the formula and reformats the display value.
			UpdateValue();
		}

		public override void Render(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// The flag switches Font, BackgroundBrush and BackgroundStyle to their conditional
			// values for the duration of the base render.
			SetFlag(LabelFlags.Rendering, true);
			base.Render(dc, renderOptions);
			SetFlag(LabelFlags.Rendering, false);
		}

		private void ApplyAutoSize()
		{
			// Depending on the mode, either the font size is fitted to the label or the label
			// width is fitted to the text; None leaves both alone.
			switch (AutoSizeMode)
			{
				case LabelSizeMode.AutoSizeTextHeight:
					var borderWidth = Border.Pen.Width;
					// Subtract border size to not displace the text.
					var paddedSize = (Vector)Transform.Size.AsMm - new Vector(borderWidth + Padding.Horizontal.AsMm, borderWidth + Padding.Vertical.AsMm);

					// If we are unable to find a glyph type face, we could not provide an accurate size.
					if (!Font.Typeface.TryGetGlyphTypeface(out var glyph))
						break;

					// Converts the padded height from mm to inches (divide by 25.4) and to 96 dpi
					// units, divides by the glyph height, and keeps at least 4. The result always
					// ends in .5: 10 mm and glyph height 1.2 give 31.496, minus 0.5 rounds to 31,
					// plus 0.5 gives 31.5.
					var maxPossibleFontSizeDesign = Math.Max(4, Math.Round((paddedSize.Y / 25.4) / glyph.Height * 96 - 0.5, MidpointRounding.ToEven) + 0.5);

					Font = new FontStyle(Font.Brush, Font.Typeface, maxPossibleFontSizeDesign, Font.TextDecoration);
					break;

				case LabelSizeMode.AutoSizeText:
					borderWidth = Border.Pen.Width;
					// Subtract border size to not displace the text.
					paddedSize = (Vector)Transform.Size.AsMm - new Vector(borderWidth + Padding.Horizontal.AsMm, borderWidth + Padding.Vertical.AsMm);
					// Measures the text at a reference size of 9, so the fitted size can be scaled
					// from this measurement.
					var currentSize = GetPreferredSize(new FontStyle(Font.Brush, Font.Typeface, 9.0));

					// Takes the smaller of two estimates scaled from the reference size 9, each
					// rounded to one decimal, with a floor of 4. The first assumes reflow into 80%
					// of the padded area (square root of the area ratio); the second fits the
					// unwrapped box. Example: padded 40 x 10 mm and reference 20 x 5 mm give 16.1
					// and 18, so 16.1.
					var maxPossibleFontSize = Math.Max(4, Math.Min(Math.Round(9.0 * Math.Sqrt(0.8 * (paddedSize.X * paddedSize.Y) / (currentSize.Width.AsMm * currentSize.Height.AsMm)), 1, MidpointRounding.ToEven),
															Math.Round(9.0 * Math.Min(paddedSize.X / currentSize.Width.AsMm, paddedSize.Y / currentSize.Height.AsMm), 1, MidpointRounding.ToEven)));
					maxPossibleFontSize = Math.Round(maxPossibleFontSize * 2.0) / 2.0;

					// NaN or infinity, for example from a negative padded area under the square
					// root, leaves the font unchanged. So does a size equal to the current one,
					// which ends the cycle of Font assignment, OnChanged and re-sizing.
					if (double.IsNaN(maxPossibleFontSize) || double.IsInfinity(maxPossibleFontSize) || maxPossibleFontSize.IsEqualTo(Font.Size, 1e-12))
						break;

					// Rounds to the nearest half unit before assigning: 16.1 becomes 16.0 and 16.3
					// becomes 16.5.
					Font = new FontStyle(Font.Brush, Font.Typeface, maxPossibleFontSize, Font.TextDecoration);
					break;

				case LabelSizeMode.AutoSizeLabel:
					// Only the width is adjusted; the height is kept as it is.
					var preferedSize = GetPreferredSize();

					var borderPadding = Border.Pen.Width + Padding.Horizontal.AsMm;
					var calcedValue = Value;
					// In design mode, when the formula has text but no value yet and a variable
					// description exists, a newly initialized default label is measured instead of
					// this one.
					if (DesignMode && !string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(calcedValue) && Globals.Globals.TryGetVariableDescription(this, _Text, out var description))
					{
						var testLabel = new LabelElement(_InspectionPlanService, _DataBindingService, _ElementStyleProvider, _LabelDataConditionResolver);
						ElementInitializer.InitializeElement(testLabel);
						preferedSize = testLabel.Transform.Size;
					}

					// The width is the preferred text width plus border and horizontal padding,
					// capped at 200 mm.
					Transform.Size = new UnitSize(Math.Min(preferedSize.Width.AsMm + borderPadding, 200), Transform.Size.Height.AsMm, PageUnit.Mm);
					break;
				// Unknown enum values throw rather than silently leaving the size as it is.
				default:
					throw new InvalidOperationException($"Unknown label size mode: {AutoSizeMode}");
				case LabelSizeMode.None:
					break;
			}
		}

		private object EvaluateContent()
		{
			// Re-entry marks the label as circular and yields null. The mark persists until
			// ResetCalculatedValue, so every later evaluation also returns null straight away.
			if (_IsEvaluating || HasCircularReference)
			{
				HasCircularReference = true;
				return null;
			}

			_IsEvaluating = true;
			try
			{
				// Error state is cleared before each attempt, so only the latest evaluation's
				// error is shown.
				HasError = false;
				ErrorText = ErrorDetail = "";

				var page = Page;
				// Without a page in a report, or with empty text, the raw text is returned
				// unparsed.
				if (page?.Report == null || string.IsNullOrEmpty(_Text))
					return _Text;

				object result;
				try
				{
					// Format information carries the current culture and the formatter; on a live
					// page the formatter is wrapped with data-derived defaults.
					var formatInfos = new FormatInformations(CultureInfo.CurrentCulture, BindDefaultsToFormatter(Formatter));

					// Runs on the thread's engine instance, with this label passed as user data
					// for system variable lookups.
					result = SystemExpressionEngine.ThreadInstance.ParseAndEval(page.Report.SystemInformation, new PiWebSystemVarUserData(this), _Text, "<user input>", formatInfos, out _);
				}
				catch (LanguageException e)
				{
					// Only language errors become error state with header and detail text; any
					// other exception propagates after the finally block resets the evaluation
					// flag.
					result = null;
					HasError = true;
					ErrorText = e.FormatErrorHeader();
					ErrorDetail = e.FormatErrorDetails();
				}
				return result;
			}
			finally
			{
				_IsEvaluating = false;
			}
		}

		private string GetDescriptionText()
		{
			string result;
			Globals.Globals.TryGetVariableDescription(this, _Text, out result);
			return result;
		}

		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// Chooses what to draw: normally the formatted value. In design mode, the raw formula
			// in red when evaluation failed (except when printing), or the variable description in
			// light gray when there is no data, an empty collection or only whitespace.
			var content = Value;
			var definingVariable = false;
			var showFormulaError = false;

			if (DesignMode)
			{
				if ((HasError || HasCircularReference) && renderOptions != ReportRenderOptions.Printer)
				{
					showFormulaError = true;
					content = Text;
				}
				else if (!_CalculatedData.HasData || (_CalculatedData.Value is IEnumerable enumerable && enumerable.IsEmpty()) || (_CalculatedData.Value is string && string.IsNullOrWhiteSpace((string) _CalculatedData.Value)))
				{
					definingVariable = true;
					content = GetDescriptionText();
				}
			}

			if (string.IsNullOrEmpty(content))
				return; // Nothing to render.

			// Subtract border size to not displace the text.
			var borderWidth = Border.Pen.Width;
			// Border and padding are removed from both dimensions, and the result is clamped to
			// non-negative values.
			var paddedSize = (Vector) Transform.Size.AsMm - new Vector(borderWidth + Padding.Horizontal.AsMm, borderWidth + Padding.Vertical.AsMm);
			var size = new Size(Math.Max(0, paddedSize.X), Math.Max(0, paddedSize.Y));

			// Swap width and height on vertical Text
			if (TextOrientation == StringOrientation.Vertical)
				size = new Size(size.Height, size.Width);

			// Text starts half a border width in, plus the left and top padding.
			var pos = new Vector(0.5 * borderWidth + Padding.Left.AsMm, 0.5 * borderWidth + Padding.Top.AsMm);

			var font = Font;
			if (showFormulaError)
				font = new FontStyle(Brushes.Red, Font.Typeface, Font.Size);
			else if (definingVariable)
				font = new FontStyle(Brushes.LightGray, Font.Typeface, Font.Size);

			// Do not render defining variable (description or value) if less than 1.5 character would be displayed. In this case the variable has certainly no value and you would just see a single glyph.
			if (definingVariable && !SignificantPortionOfTextVisible(content, size.Width))
				return;

			var verticalText = TextOrientation == StringOrientation.Vertical;
			try
			{
				if (verticalText)
				{
					// Rotating 90 degrees and then shifting right by the label width lays the
					// swapped-size text box over the label, with lines running top to bottom from
					// the right edge.
					var matrix = new Matrix();
					matrix.Rotate(90);
					matrix.Translate(Transform.Size.AsMm.Width, 0.0);
					dc.PushTransform(new MatrixTransform(matrix));
				}

				// Outlined text is drawn as geometry: filled white and stroked with the font
				// brush, with a pen width of the font size divided by 200. It bypasses the drawing
				// cache.
				if (OutlineText)
				{
					var formattedText = GetFormattedText(content, font, size, WordWrap, EllipsisAlignmentMiddle, TextAlignment, AutoSizeMode != LabelSizeMode.AutoSizeTextHeight);
					var outlineTextOffset = Point.Add(DrawingHelper.AlignText(formattedText, TextAlignment, size, WordWrap), pos);

					dc.DrawGeometry(Brushes.White, new Pen(font.Brush, font.Size / 200), formattedText.BuildGeometry(outlineTextOffset));
				}
				else
				{
					// Plain text goes through the shared drawing cache.
					var drawing = GetFormattedTextDrawing(content, font, size, WordWrap, EllipsisAlignmentMiddle, TextAlignment, AutoSizeMode != LabelSizeMode.AutoSizeTextHeight, pos);
					dc.DrawDrawing(drawing);
				}
			}
			finally
			{
				// The pop matches the push even when drawing throws, so the caller's transform
				// stack stays balanced.
				if (verticalText)
					dc.Pop();
			}
		}

		private bool SignificantPortionOfTextVisible(string value, double width)
		{
			// Width is converted from mm to device-independent pixels (25.4/96 mm each), and room
			// for more than 1.5 characters is required; a 0.5 mm area is about 1.9 px, which fails
			// for any character width of 1.26 px or more.
			if (string.IsNullOrEmpty(value))
				return false;

			// Millimeters per device independent pixel.
			return (width / 0.26458333333333334) > 1.5 * Font.SingleCharacterFontWidth;
		}

		private static FormattedText GetFormattedText(string value, FontStyle font, Size size, bool wordWrap, bool ellipsisAlignmentMiddle, System.Drawing.ContentAlignment alignment, bool trimming)
		{
			var result = font.CreateFormattedText(value, size, wordWrap, ellipsisAlignmentMiddle, alignment);

			// AutoSizeTextHeight passes false, so text already sized to the height is not trimmed.
			if (!trimming)
				result.Trimming = TextTrimming.None;

			return result;
		}

		private static Drawing GetFormattedTextDrawing(string value, FontStyle font, Size size, bool wordWrap, bool ellipsisAlignmentMiddle, System.Drawing.ContentAlignment alignment, bool trimming, Vector pos)
		{
			// Texts of 20 characters or more are built fresh each time, so only short strings
			// occupy the shared cache.
			if (value.Length >= 20)
			{
				return CreateFormattedTextDrawing(value, font, size, wordWrap, ellipsisAlignmentMiddle, alignment, trimming, pos);
			}

			var key = TextCacheKey.Create(value, font, size, wordWrap, ellipsisAlignmentMiddle, alignment, trimming, pos);
			bool success;
			Drawing result;
			// The lock covers only the lookups. Building happens outside it, so two threads may
			// build the same drawing; the second to lock finds the entry, skips the add and
			// returns its own copy.
			lock (CachedTexts)
			{
				success = CachedTexts.TryGetValue(key, out result);
			}

			if (success)
				return result;

			var drawing = CreateFormattedTextDrawing(value, font, size, wordWrap, ellipsisAlignmentMiddle, alignment, trimming, pos);
			// Freezing makes the drawing immutable, so one instance can be shared across labels
			// and threads.
			drawing.Freeze();
			lock (CachedTexts)
			{
				success = CachedTexts.TryGetValue(key, out result);
				if (!success)
					CachedTexts.Add(key, drawing);
			}

			return drawing;
		}

		private static DrawingGroup CreateFormattedTextDrawing(string value, FontStyle font, Size size, bool wordWrap, bool ellipsisAlignmentMiddle, System.Drawing.ContentAlignment alignment, bool trimming, Vector pos)
		{
			// The text is placed at its alignment offset inside the size, shifted by pos, and
			// recorded into a DrawingGroup.
			var text = GetFormattedText(value, font, size, wordWrap, ellipsisAlignmentMiddle, alignment, trimming);
			var point = Point.Add(DrawingHelper.AlignText(text, alignment, size, wordWrap), pos);

			var drawing = new DrawingGroup();
			using (var textDc = drawing.Open())
			{
				textDc.DrawText(text, point);
			}

			return drawing;
		}

		protected override void OnChanged([CallerMemberName] string propertyName = null)
		{
			// Auto size mode, text, size, padding and font changes re-run ApplyAutoSize before the
			// base notification. The empty name sent by EndDeserialization matches none of them.
			if (propertyName == "AutoSizeMode" || propertyName == DefaultText || propertyName == "Size" || propertyName == "Padding" || propertyName == "Font")
				ApplyAutoSize();

			base.OnChanged(propertyName);
		}

		public override void SetAttributesFor<T>(T item)
		{
			// Inspection plan entities go to the nested setter; any other item is handled by the
			// base.
			var entities = item as IEnumerable<IInspectionPlanEntity>;
			if (entities != null)
			{
				new InspectionPlanElementAttributeSetter().SetAttributes(this, entities);
				return;
			}

			base.SetAttributesFor(item);
		}

		protected override ModificationHelper InitializeModificationHelper()
		{
			// Supplies the shared highlighting palette to the modification helper.
			return new LabelModificationHelper(this, HighlightingColors);
		}

		public UnitSize GetPreferredSize()
		{
			return GetPreferredSize(Font);
		}

		private UnitSize GetPreferredSize(FontStyle font)
		{
			// In design mode, an empty value is replaced by the variable description so the
			// preferred size matches what DoRender shows; the measurement is untrimmed and has 1
			// added to width and height.
			var value = Value;
			if (DesignMode && !string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(value))
				Globals.Globals.TryGetVariableDescription(this, _Text, out value);

			var formattedText = font.CreateFormattedText(value);
			formattedText.Trimming = TextTrimming.None;

			return new UnitSize(formattedText.Width + 1, formattedText.Height + 1, PageUnit.Mm);
		}

		public virtual void MirrorVertically()
		{
			// Reflects the rotation angle within the 0 to 360 range: 30 becomes 330.
			Transform.RotationAngle = 360 - Transform.RotationAngle;
		}

		public virtual void MirrorHorizontally()
		{
			Transform.RotationAngle = 360 - Transform.RotationAngle;
		}

		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// True after any UpdateValue until ResetCalculatedValue clears it.
		/// </summary>
		public bool IsValueCalculated { get; private set; }
		/// <summary>
		/// Set by EvaluateContent on re-entry and cleared only by ResetCalculatedValue.
		/// </summary>
		public bool HasCircularReference { get; private set; }

		public void ResetCalculatedValue()
		{
			// Returns the label to the never-evaluated state, so the next Value read evaluates
			// again. Error state is not touched here; EvaluateContent clears it on its next run.
			HasCircularReference = false;

			IsValueCalculated = false;
			_ValueInitialized = false;
			_CalculatedData = SingleDataContainer.Unset;
			_Value = string.Empty;
		}

		[Browsable(false)]
		public object CalculatedValue
		{
			get
			{
				// Raw evaluation result; null when unset, when null was evaluated, or when DBNull
				// was evaluated.
				return _CalculatedData.Value;
			}
		}

		#region ILabelElement Members

		public void UpdateValue()
		{
			// Remembers the previous result so it can be compared with SingleDataContainer
			// equality after evaluation.
			var currentData = _CalculatedData;
			_CalculatedData = new SingleDataContainer(EvaluateContent());

			IsValueCalculated = true;

			var hasChanges = !Equals(currentData, _CalculatedData);

			// Reformatting happens when the result changed or the formatter asks for an update on
			// every paint.
			if (hasChanges || (Formatter?.UpdateOnPaint ?? false))
			{
				_ResultFormat = null;
				if (HasError)
				{
					_Value = "";
				}
				else
				{
					// Two-step conversion: first to the formatter's supported type, keeping the
					// raw value if that fails, then to a string using the formatter with bound
					// defaults. If both fail, the value's own ToString is used.
					if (!TypeTools.TryConvertValue(_CalculatedData.Value, Formatter.SupportedType, new FormatInformations(CultureInfo.CurrentCulture), out var stringFormated))
						stringFormated = _CalculatedData.Value;

					var formatter = BindDefaultsToFormatter(Formatter);
					if (!TypeTools.TryConvertValue(stringFormated, SystemVarDataType.String, new FormatInformations(CultureInfo.CurrentCulture, formatter), out var v))
						v = stringFormated;
					_Value = v?.ToString();

					// The conditional style is computed from the raw value, not the display
					// string, and is consulted by the style getters while rendering.
					_ResultFormat = Formatter.ApplyStyle(_CalculatedData.Value, this, new FormatInformations(CultureInfo.CurrentCulture));

					// Drops the cached background so a changed conditional background style takes
					// effect on the next render.
					ResetElementBackgroundStyle();
				}
			}

			// Marked initialized even on error, so the Value getter does not evaluate again until
			// a reset.
			_ValueInitialized = true;

			// Auto sizing follows only real result changes, not per-paint reformatting.
			if (hasChanges)
				ApplyAutoSize();

			ValueUpdated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns web elements that are used in this label.
		/// </summary>
		/// <returns>Elements that are used in this label.</returns>
		public ElementConnection[] GetElementConnections()
		{
			if (string.IsNullOrWhiteSpace(_Text))
				return new ElementConnection[0];

			try
			{
				// Parse errors end in the catch and give no connections. Each name used in Value
				// or Values calls is resolved to labels; names with no matching label are dropped.
				var root = SystemExpressionEngine.ThreadInstance.Parse(_Text, true);
				if (root == null)
					return new ElementConnection[0];

				var connectedElementInfos = GetConnectedElementInfos(root);

				var labelList = new List<ElementConnection>();

				foreach (var info in connectedElementInfos)
				{
					ILabelElement[] compatibleLabels;

					// A name used with Values matches every label of that name; otherwise only the
					// single label found counts.
					if (info.ResultType == ConnectedElementResult.ValueList)
						compatibleLabels = ElementFinder.FindLabelsByName(this, info.Name);
					else
					{
						var singleLabelWithName = ElementFinder.FindLabelByName(this, info.Name);
						compatibleLabels = singleLabelWithName == null ? new ILabelElement[0] : new[] {singleLabelWithName};
					}
					
					var elementsList = compatibleLabels.Cast<Element>().ToList();

					if (elementsList.Any())
						labelList.Add(new ElementConnection(elementsList.ToArray(), ConnectionType.ByName, info.Name));
				}

				return labelList.ToArray();
			}
			catch (LanguageException)
			{
				return new ElementConnection[0];
			}
		}

		#endregion

		// AntLR knows only single and double quotations strings strings. This method parses the abstract syntax tree to return This connection name string.
		private string GetConnectedNameFromParameters(AcceptingParameterListNode node)
		{
			// Only a call with exactly one argument counts. The argument is evaluated, and a
			// non-string result gives null, which the caller skips.
			if (node == null || node.ChildCount != 1)
				return null;

			return SystemExpressionEngine.ThreadInstance.Eval(Page?.Report.SystemInformation, new PiWebSystemVarUserData(this), node.GetChild(0) as CommonAcceptingNode, out _) as string;
		}

		// Parses the abstract syntax tree of this label to find all connected labels
		private IEnumerable<ConnectedElementInfo> GetConnectedElementInfos(ITree tree)
		{
			// Breadth-first walk over the syntax tree; the dictionary collapses repeated names and
			// records whether any use of a name was a Values call.
			if (tree == null || tree.ChildCount == 0)
				return new ConnectedElementInfo[0];

			var dict = new Dictionary<string, bool>();
			var que = new Queue<ITree>(16);
			que.Enqueue(tree);

			while (que.Any())
			{
				var node = que.Dequeue();

				// Children are queued before the check, so the continue below does not stop nested
				// calls from being visited.
				for (var i = 0; i < node.ChildCount; i++)
					que.Enqueue(node.GetChild(i));

				if (node is AcceptingFunctionNode functionNode && IsAnyValueSystemVar(functionNode.GetChild(0) as AcceptingIdNode, out var varName))
				{
					var name = GetConnectedNameFromParameters(functionNode.GetChild(1) as AcceptingParameterListNode);
					if (string.IsNullOrWhiteSpace(name)) continue;

					// Once a name is a value list it stays one:
					// ${Value("A")+Values("A")+Value("B")} yields A as a list and B as a single
					// value.
					if (!dict.TryGetValue(name, out var returnsValueList)) returnsValueList = false;
					dict[name] = ReturnsValueList(varName, returnsValueList);
				}
			}

			return dict.Select(p => new ConnectedElementInfo(p.Key, p.Value ? ConnectedElementResult.ValueList : ConnectedElementResult.SingleValue)).ToArray();
		}

		/// <summary>
		/// Pairs a referenced label name with whether it resolves to one label or to all labels of
		/// that name.
		/// </summary>
		private class ConnectedElementInfo
		{
			public ConnectedElementInfo(string name, ConnectedElementResult resultType)
			{
				Name = name;
				ResultType = resultType;
			}

			public string Name { get; }
			public ConnectedElementResult ResultType { get; }
		}

		private enum ConnectedElementResult
		{
			SingleValue,
			ValueList
		}

		// We're only interested in functions containing the token "Value" or "Values".
		private static bool IsAnyValueSystemVar(AcceptingIdNode value, out string varName)
		{
			varName = null;

			// The comparison is ordinal and case-sensitive, so only the exact spellings Value and
			// Values match.
			if (value == null || (!string.Equals(value.Text, "Value") && !string.Equals(value.Text, "Values")))
				return false;

			varName = value.Text;
			return true;
		}

		// Labels may contain calls to Value and Values; The list is updated if (and only if) a Values call is made.
		private static bool ReturnsValueList(string varName, bool returnsValueListAlready)
		{
			return returnsValueListAlready || string.Equals(varName, "Values");
		}

		#region SystemVarCollection integration

		/// <summary>
		/// Tooltip text comes from the LabelElement resources.
		/// </summary>
		public string DragDropTooltip => ResourceHelper.Get<LabelElement>("DragDropTooltip");

		public bool IsDropSupported(object draggedObject)
		{
			// Drops must be a non-empty array made only of labels, and must not include this
			// label.
			var connections = draggedObject as Element[];
			var isViable = connections != null && connections.Length > 0 && connections.All(e => e is ILabelElement && !Equals(e, this));
			if (!isViable)
				return false;

			var queue = connections.OfType<LabelElement>().ToArray();
			// Follows the dropped labels' connections level by level. Reaching this label would
			// create a cycle, so the drop is refused; the visited set expands each label once, so
			// existing cycles elsewhere still end.
			var visited = new HashSet<LabelElement>(queue);
			while (queue.Length > 0 && isViable)
			{
				if (queue.Any(e => Equals(e, this)))
				{
					isViable = false;
					break;
				}

				queue = queue.SelectMany(connection => connection.GetElementConnections().SelectMany(e => e.Elements)).OfType<LabelElement>().Where(visited.Add).ToArray();
			}
			return isViable;
		}

		public void HandleDataObjects(object draggedObject)
		{
			var connections = draggedObject as Element[];
			// Any other drop payload clears the formula.
			if (connections == null || connections.Length <= 0 || connections.Any(e => !(e is ILabelElement)))
			{
				Text = string.Empty;
				return;
			}

			var newConnectedLabels = connections.OfType<ILabelElement>().ToArray();

			HashSet<string> names = null;
			// The counter starts at the first number not already used as a Text name on the page;
			// for example, if Text1 exists, the first unnamed dropped label becomes Text2.
			var i = 1;
			foreach (var value in newConnectedLabels)
			{
				if (string.IsNullOrEmpty(value.Name))
				{
					if (names == null)
					{
						names = new HashSet<string>();
						names.UnionWith(Page.FindAll(true).OfType<ILabelElement>().Where(e => !string.IsNullOrEmpty(e.Name)).Select(e => e.Name));

						while (names.Contains(DefaultText + i))
							i++;
					}

					value.Name = DefaultText + i++;
				}
			}

			// The formula sums one Value call per dropped label, e.g.
			// ${Value("Text2")+Value("Text3")}.
			var formula = new StringBuilder();
			formula.Append("${");
			for (var fCounter = 0; fCounter < newConnectedLabels.Length; fCounter++)
			{
				formula.Append("Value(\"");
				formula.Append(newConnectedLabels[fCounter].Name);
				formula.Append("\")");
				if (fCounter < newConnectedLabels.Length - 1)
					formula.Append("+");
			}
			formula.Append("}");
			Text = formula.ToString();

		}

		[Browsable(false)]
		public string ErrorText { get; private set; }

		[Browsable(false)]
		public string ErrorDetail { get; private set; }

		/// <summary>
		/// Error properties are written only by EvaluateContent and read by the tooltip and
		/// design-mode rendering.
		/// </summary>
		[Browsable(false)]
		public bool HasError { get; private set; }

		[Browsable(false)]
		public string PrimaryVariable
		{
			// Alias for Text, so assignments go through the same null and change checks.
			get { return Text; }
			set { Text = value; }
		}
		
		#endregion

		#region Equals and GetHashCode implementations

		/// <summary>
		/// Distinguishes "never evaluated" (Unset) from "evaluated to nothing". Comparing Unset
		/// with an evaluated null gives false, so a first evaluation yielding null still counts as
		/// a change in UpdateValue.
		/// </summary>
		private struct SingleDataContainer
		{
			private readonly bool _IsSet;

			public SingleDataContainer(object obj)
				: this(obj, true)
			{
			}

			public static readonly SingleDataContainer Unset = new SingleDataContainer(null, false);

			public readonly object Value;
			public readonly bool HasData;

			private SingleDataContainer(object obj, bool isSet)
			{
				_IsSet = isSet;

				// Null and DBNull both count as no data, so they compare equal to each other.
				if (!_IsSet || obj == null || obj == DBNull.Value)
				{
					Value = null;
					HasData = false;
				}
				else
				{
					Value = obj;
					HasData = true;
				}
			}

			public override bool Equals(object obj)
			{
				// A non-container argument is compared as if wrapped, so a container holding 5
				// equals the plain value 5.
				var data = obj is SingleDataContainer ? (SingleDataContainer) obj : new SingleDataContainer(obj);
				return this == data;
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = _IsSet.GetHashCode();
					hashCode = (hashCode * 397) ^ (Value != null ? Value.GetHashCode() : 0);
					hashCode = (hashCode * 397) ^ HasData.GetHashCode();
					return hashCode;
				}
			}

			public static bool operator ==(SingleDataContainer singleData1, SingleDataContainer singleData2)
			{
				// Unset equals only Unset; two set containers without data are equal; otherwise
				// the values are compared with object.Equals.
				if (singleData1._IsSet != singleData2._IsSet)
					return false;
				if (!singleData1._IsSet)
					return true;

				if (singleData1.HasData != singleData2.HasData)
					return false;
				if (!singleData1.HasData)
					return true;

				return Equals(singleData1.Value, singleData2.Value);
			}

			public static bool operator !=(SingleDataContainer singleData1, SingleDataContainer singleData2)
			{
				return !(singleData1 == singleData2);
			}

			public override string ToString()
			{
				return Value?.ToString() ?? string.Empty;
			}
		}

		private class InspectionPlanElementAttributeSetter : ElementAttributeSetter<LabelElement, IEnumerable<IInspectionPlanEntity>>
		{
			protected override void OnSetAttributes(LabelElement element, IEnumerable<IInspectionPlanEntity> data)
			{
				// Inspection plan data replaces only empty or default text with a formula for the
				// entity name; custom text is kept.
				if (data.Any())
					if (element.Text == "" || element.Text == LabelElement.DefaultText)
						element.Text = "${Qdb.InspectionPlanEntity.Name}";
			}
		}

		/// <summary>
		/// Cache key covering every input that affects the cached text drawing.
		/// </summary>
		private class TextCacheKey
		{
			private readonly string _Text;
			private System.Drawing.ContentAlignment _Alignment;
			private FontStyle _Font;
			private Vector _Position;
			private Size _Size;
			private bool _WordWrap;
			private bool _Trimming;
			private bool _EllipsisAlignmentMiddle;

			private TextCacheKey(string text)
			{
				_Text = text;
			}

			public static TextCacheKey Create(string text, FontStyle font, Size size, bool wordWrap, bool ellipsisAlignmentMiddle, System.Drawing.ContentAlignment alignment, bool trimming, Vector pos)
			{
				return new TextCacheKey(text) {_Alignment = alignment,_Font = font, _WordWrap = wordWrap, _EllipsisAlignmentMiddle = ellipsisAlignmentMiddle, _Trimming = trimming, _Position = pos, _Size = size};
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as TextCacheKey);
			}

			private bool Equals(TextCacheKey other)
			{
				// Every stored input must match, so the same text with a different font, size,
				// position or layout gets its own drawing.
				return other != null
					   && other._Text.Equals(_Text)
					   && other._WordWrap.Equals(_WordWrap)
					   && other._EllipsisAlignmentMiddle.Equals(_EllipsisAlignmentMiddle)
					   && other._Trimming.Equals(_Trimming)
					   && other._Alignment.Equals(_Alignment)
					   && Equals(other._Position, _Position)
					   && Equals(other._Size, _Size)
					   && other._Font.Equals(_Font);
			}

			public override int GetHashCode()
			{
				// Hashes only the text; keys that differ in layout share a bucket and are told
				// apart by Equals.
				return _Text.GetHashCode();
			}

			public override string ToString()
			{
				return _Text;
			}
		}

		#endregion
		
		#region Flags

		[Flags]
		private enum LabelFlags : ushort
		{
			/// <summary>
			/// Bit values combined in _Flags and tested with GetFlag.
			/// </summary>
			None = 0x00,
			Rendering = 0x01,
			WordWrap = 0x02,
			OutlineText = 0x04,
			EllipsisAlignmentMiddle = 0x08
		}

		private void ResetElementBackgroundStyle()
		{
			// Unsubscribes and disposes the cached style; GetElementBackgroundStyle creates a new
			// one on demand.
			if (_ElementBackgroundStyle != null)
			{
				_ElementBackgroundStyle.Invalidated -= OnElementBackgroundStyleInvalidated;
				_ElementBackgroundStyle.Dispose();
				_ElementBackgroundStyle = null;
			}
		}

		private ElementBackgroundStyle GetElementBackgroundStyle()
		{
			// Created lazily from the current BackgroundStyle and kept until the next reset.
			if (_ElementBackgroundStyle != null)
				return _ElementBackgroundStyle;

			var style = _ElementStyleProvider.CreateStyle(BackgroundStyle);
			style.Invalidated += OnElementBackgroundStyleInvalidated;
			_ElementBackgroundStyle = style;

			return style;
		}

		private void OnElementBackgroundStyleInvalidated(object sender, ElementStyleInvalidateEventArgs args)
		{
			// Style invalidation becomes a change notification for BackgroundStyle, which does not
			// trigger auto sizing.
			OnChanged(nameof(BackgroundStyle));
		}

		#endregion

		#region SystemVarCollection Association

		#region IDependentVariablesAccessor Members

		protected override void AddDependentVariables(ICollection<string> dependentVariables)
		{
			// The whole formula text and every non-empty string argument of formatter conditions
			// are reported as dependent variables.
			base.AddDependentVariables(dependentVariables);

			if (!string.IsNullOrEmpty(Text))
				dependentVariables.Add(Text);

			if (Formatter?.Conditions != null)
				foreach (var condition in Formatter.Conditions)
				foreach (var arg in condition.Arguments)
					if (arg is string label && !string.IsNullOrEmpty(label))
						dependentVariables.Add(label);
		}

		protected override void UpdateDependentVariables(Version version)
		{
			base.UpdateDependentVariables(version);

			// The formula and the string condition arguments are rewritten in place for the given
			// version.
			_Text = SystemVarConverter.UpdateExpression(_Text, version);

			if (Formatter?.Conditions != null)
				foreach (var condition in Formatter.Conditions)
				for (var i = 0; i < condition.Arguments.Length; i++)
				{
					var text = condition.Arguments[i] as string;
					if (text != null)
						condition.Arguments[i] = SystemVarConverter.UpdateExpression(text, version);
				}
		}

		#endregion

		#endregion

		#region Serialization

		public override void Serialize(IWritableNode node)
		{
			// Only values that differ from the defaults restored in BeginDeserialization are
			// written; the font is always written.
			base.Serialize(node);

			// The text is written under the DefaultText node name, which Deserialize reads back
			// under the same name.
			if (Text != DefaultText)
				node.WriteStringElement(DefaultText, Text);

			if (TextAlignment != System.Drawing.ContentAlignment.MiddleLeft)
				node.WriteEnumElement("TextAlignment", TextAlignment);

			if (TextOrientation != StringOrientation.Horizontal)
				node.WriteEnumElement("TextOrientation", TextOrientation);

			if (AutoSizeMode != LabelSizeMode.None)
				node.WriteEnumElement("AutoSizeMode", AutoSizeMode);

			if (WordWrap == false)
				node.WriteBooleanElement("WordWrap", false);

			if (EllipsisAlignmentMiddle)
				node.WriteBooleanElement("EllipsisAlignmentMiddle", true);

			if (OutlineText)
				node.WriteBooleanElement("OutlineText", true);

			node.PushNode("FontRes");
			node.WriteResource(_Font);
			node.PopNode();

			// Non-default styles store their type info, so Deserialize can recreate the concrete
			// class before reading its content.
			if (!(BackgroundStyle is DefaultBackgroundStyle))
			{
				node.PushNode("BackgroundStyle");
				node.WriteTypeInfo(BackgroundStyle);
				BackgroundStyle.Serialize(node);
				node.PopNode();
			}

			// The default value is just this object.
			if (Formatter != null && (!(Formatter is DefaultLabelDataFormatter) || Formatter.AppliesStyle))
			{
				node.PushNode("Formatter");
				node.WriteTypeInfo(Formatter);
				Formatter.Serialize(node);
				node.PopNode();
			}

			// Empty padding is omitted, and BeginDeserialization restores it as Padding.Empty.
			if (!Padding.Equals(Padding.Empty))
			{
				node.PushNode("PaddingRes");
				node.WriteResource(Padding);
				node.PopNode();
			}

			if (!string.IsNullOrWhiteSpace(Name))
				node.WriteStringElement("Name", Name);
		}

		private IDisplayTextFormater BindDefaultsToFormatter(IDisplayTextFormater formatter)
		{
			// Without a live page, the formatter is returned unwrapped.
			if (Page == null || Page.IsDisposed)
				return formatter;

			// Wraps the label's own Formatter, passing GenerateFormatEnvironment as a callback
			// that supplies precision and unit from the bound data.
			return Formatter == null
				? formatter
				: new DefaultBindingFormatter(
					Formatter,
					new DisplayTextFormatEnvironment(GenerateFormatEnvironment));
		}

		private DisplayTextFormatEnvironment.DeferredDisplayTextFormatSettings GenerateFormatEnvironment()
		{
			// Default settings are returned when the multi-characteristic type wants a data name
			// but none is bound, or when no entities are bound.
			var dataName = this.GetResultingDataNames();
			if (dataName.DataNames.Count < 1 && dataName.MultiType.WantsDataName())
				return default;

			var entities = _DataBindingService.GetEntities(this, false);
			if (entities.Count == 0)
				return default;

			var dataContext = _InspectionPlanService.GetEntity(PathInformationExtension.FindCommonParent(entities.Select(e => e.Path)));
			// Precision and unit come from the common parent of all bound entity paths; a missing
			// or non-int precision becomes null before validation.
			var dec = dataContext?[DecimalPrecisionAttributeKey] as int?;
			var unit = dataContext?[UnitSymbolAttributeKey] as string;

			return new DisplayTextFormatEnvironment.DeferredDisplayTextFormatSettings()
			{
				DecimalPrecision = (ushort?)DecimalPrecisionValidator.ValidatePrecision(dec),
				Unit = unit,
			};
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Base nodes are handled first. Known names then set fields directly, bypassing
			// setters, so no OnChanged or auto sizing runs mid-load.
			if (base.Deserialize(node))
				return true;

			switch (node.Name)
			{
				case "Name":
					_Name = node.ReadStringElement();
					break;
				case DefaultText:
					_Text = node.ReadStringElement();
					break;
				case "TextAlignment":
					_TextAlignment = node.ReadEnumElement<System.Drawing.ContentAlignment>();
					break;
				case "TextOrientation":
					_StringOrientation = node.ReadEnumElement<StringOrientation>();
					break;
				case "FontRes":
					_Font = node.ReadResource<FontStyle>();
					break;
				case "FormatterRes":
					// Formatters stored as a resource are cloned, so the label keeps its own
					// instance.
					var serialized = node.ReadResource<LabelDataFormatter>();
					_LabelDataFormatter = serialized.Clone<LabelDataFormatter>(null);
					break;
				case "Formatter":
					_LabelDataFormatter = (LabelDataFormatter) node.CreateObjectFromTypeInfo();
					if (_LabelDataFormatter != null)
						node.Deserialize(_LabelDataFormatter);
					break;
				case "BackgroundStyle":
					_BackgroundStyle = (BackgroundStyle) node.CreateObjectFromTypeInfo();
					if (_BackgroundStyle != null)
						node.Deserialize(_BackgroundStyle);
					break;
				// AutoSizeContent set to true maps to AutoSizeText; false leaves the mode
				// unchanged.
				case "AutoSizeContent":
					if (node.ReadBooleanElement())
						_LabelSizeMode = LabelSizeMode.AutoSizeText;
					break;
				case "AutoSizeMode":
					_LabelSizeMode = node.ReadEnumElement<LabelSizeMode>();
					break;
				case "WordWrap":
					SetFlag(LabelFlags.WordWrap, node.ReadBooleanElement());
					break;
				case "EllipsisAlignmentMiddle":
					SetFlag(LabelFlags.EllipsisAlignmentMiddle, node.ReadBooleanElement());
					break;
				case "OutlineText":
					SetFlag(LabelFlags.OutlineText, node.ReadBooleanElement());
					break;
				case "PaddingRes":
					_Padding = node.ReadResource<Padding>();
					break;
				case "Padding":
					_Padding = Padding.Deserialize(node);
					break;
				case "FontStyle":
					_Font = FontStyle.Deserialize(node);
					break;
				// Unknown node names return false so the caller can handle them.
				default:
					return false;
			}

			return true;
		}

		public override void BeginDeserialization(Version version)
		{
			// Resets every field that Serialize may omit, so a missing node means the default
			// value.
			base.BeginDeserialization(version);

			_Name = string.Empty;
			_Text = DefaultText;
			_Value = "";
			_ValueInitialized = false;
			_CalculatedData = SingleDataContainer.Unset;
			HasError = false;
			ErrorText = ErrorDetail = "";
			_TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
			_StringOrientation = StringOrientation.Horizontal;
			_Padding = Padding.Empty;
			_LabelSizeMode = LabelSizeMode.None;
			// The flags are set one by one rather than replacing _Flags, so the Rendering bit is
			// left untouched.
			SetFlag(LabelFlags.WordWrap, true);
			SetFlag(LabelFlags.EllipsisAlignmentMiddle, false);
			SetFlag(LabelFlags.OutlineText, false);
			// Formatter and background style start out null; EndDeserialization and the
			// BackgroundStyle getter provide defaults when no node supplies them.
			_LabelDataFormatter = null;
			_BackgroundStyle = null;
			ResetElementBackgroundStyle();
		}

		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);

			// Before 3.80 the default was "FirstOnly".
			if (version < Version38)
				DataBinding.MultiType = MultiCharacteristicType.SelectedOnly;

			// Labels saved without a Formatter node get the default formatter.
			if (_LabelDataFormatter == null)
				_LabelDataFormatter = new DefaultLabelDataFormatter();

			// Notifies listeners with an empty property name, which does not trigger auto sizing.
			OnChanged("");
		}

		#endregion

		#region IPropertyGridFiltered Members

		public override void AdjustProperties(DescriptorCollection<Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// Text through EllipsisAlignmentMiddle get positions 2 to 6, and Name is placed at
			// 100.
			var position = 1;
			propertyDescriptors[DefaultText].EditorProperties.Position = ++position;
			propertyDescriptors["TextOrientation"].EditorProperties.Position = ++position;
			propertyDescriptors["AutoSizeMode"].EditorProperties.Position = ++position;
			propertyDescriptors["WordWrap"].EditorProperties.Position = ++position;
			propertyDescriptors["EllipsisAlignmentMiddle"].EditorProperties.Position = ++position;

			propertyDescriptors["Name"].EditorProperties.Position = 100;
			// BackgroundStyle through OutlineText get positions 10 to 15.
			position = 9;

			propertyDescriptors["BackgroundStyle"].EditorProperties.Position = ++position;
			propertyDescriptors["Font"].EditorProperties.Position = ++position;
			propertyDescriptors["TextAlignment"].EditorProperties.Position = ++position;
			propertyDescriptors["Padding"].EditorProperties.Position = ++position;
			propertyDescriptors["Formatter"].EditorProperties.Position = ++position;
			propertyDescriptors["OutlineText"].EditorProperties.Position = ++position;
			// The extra descriptor edits the same Formatter property through a conditional
			// presenter placed after Formatter; its metadata resolves services from the report
			// when a page is attached.
			propertyDescriptors["ConditionalFormatter"] = new Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor(
				nameof(Formatter),
				typeof(LabelDataFormatter))
			{
				Name = ResourceHelper.Get<LabelElement>("Prop.ConditionalFormatter"),
				Description = ResourceHelper.Get<LabelElement>("ConditionalFormatter"),
				Category = Zenlelio.WELVIREL.PiWeb.PropertyGrid.WellKnownCategories.Appearance,
				EditorProperties = new EditorPropertyAttribute
				{
					PresenterType = typeof(ConditionalLabelDataFormatterPropertyViewModel),
					Position = propertyDescriptors["Formatter"].EditorProperties.Position + 1,
					EntryType = default(Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorPropertyEntryType),
				},
				Metadata = new ConditionalLabelDataFormatterPropertyMetaData(_LabelDataConditionResolver, () => Page?.Report?.ServiceContainer.InstanceResolver)
			};

			// Middle ellipsis is hidden whenever word wrap is off or auto sizing is on, matching
			// the rules its setter enforces.
			if (WordWrap == false)
				propertyDescriptors.Remove("EllipsisAlignmentMiddle");
			if (AutoSizeMode != LabelSizeMode.None)
				propertyDescriptors.Remove("EllipsisAlignmentMiddle");
		}

		#endregion
	}
}
