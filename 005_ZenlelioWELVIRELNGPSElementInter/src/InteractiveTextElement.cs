/*
 * Shows the value of a system-variable expression stored in Text and lets the user edit it. When
 * the expression resolves to a writable system variable, data updates and Text changes evaluate it
 * into CalculatedValue. UpdateValue then formats that into the displayed Value string through the
 * Formatter, and the formatter's conditional result format can override the background style.
 * Assigning Value writes back through the variable and raises WriteSuccess or WriteError.
 * Serialization omits most default settings; BeginDeserialization resets fields so Deserialize can
 * fill them, and EndDeserialization adapts older files and restores a default formatter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using CatalogEntry = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogEntry;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements {
	/// <summary>
	/// An element that displays and allows to edit the evaluation of an expression.
	/// </summary>
	[Icon( typeof( InteractiveTextElement ) )]
	[I18NDescription( "Description", typeof( InteractiveTextElement ) )]
	[I18NTooltip( "Tooltip", typeof( InteractiveTextElement ) )]
	[PopupMenu( typeof( WritableSystemVarConnectedElementPopupMenu ), false, TopMostPopup = true, Position = 90, Separator = false )]
	[Floaty( typeof( Label.LabelElementFloatyView ), typeof( Label.LabelElementFloatyViewModel ) )]
	[InteractivePresentation( typeof( InteractiveTextElementViewModel ) )]
	public sealed class InteractiveTextElement : InteractiveElement, ILabelElement, IWritableSystemVarConnectedElement {
		/// <summary>
		/// Shared default border with all four sides drawn with a 0.1 wide black pen; assigned in
		/// the constructor.
		/// </summary>
		private static readonly BorderStyle DefaultBorder = new BorderStyle( BorderType.Left | BorderType.Top | BorderType.Right | BorderType.Bottom, new PenStyle( System.Windows.Media.Brushes.Black, 0.1 ) );
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IElementStyleProvider _ElementStyleProvider;
		private readonly ILabelDataConditionResolver _LabelDataConditionResolver;

		/// <summary>
		/// Null between BeginDeserialization and EndDeserialization; otherwise set by the
		/// constructor or the Formatter setter.
		/// </summary>
		private LabelDataFormatter _LabelDataFormatter;
		private BackgroundStyle _BackgroundStyle;

		/// <summary>
		/// Cached result of GetElementBackgroundStyle; ResetElementBackgroundStyle disposes it and
		/// sets it to null so the next read rebuilds it.
		/// </summary>
		private ElementBackgroundStyle _ElementBackgroundStyle;        
		/// <summary>
		/// Produced by Formatter.ApplyStyle in UpdateValue and cleared whenever Formatter is
		/// replaced; GetElementBackgroundStyle reads its background style.
		/// </summary>
		private ConditionTargetFormat _ResultFormat;
        /// <summary>
        /// Set by UpdateValue; while false, the Value getter first loads and formats the variable
        /// value. BeginDeserialization resets it.
        /// </summary>
        private bool _ValueInitialized = false;
        private bool _WrapText = false;
        private bool _AcceptsReturn = false;
        private bool _AcceptsTab = false;
        private bool _HasInvalidExpression;
		private string _Text = "";
		private string _Name = string.Empty;
		/// <summary>
		/// Formatted display string returned by Value; rebuilt only by UpdateValue.
		/// </summary>
		private string _Value = "";
		private ContentAlignment _TextAlignment = ContentAlignment.MiddleLeft;
		private FontStyle _Font = FontStyle.DefaultFontStyle;
		/// <summary>
		/// Constructor default of 0.7 mm on every side. BeginDeserialization resets it to
		/// Padding.Empty, so a loaded element without a Padding node has no padding.
		/// </summary>
		private Padding _Padding = new Padding( new UnitValue( 0.7, PageUnit.Mm ) );

		/// <summary>
		/// gaugeService is used only to build GaugeParameters, so it is not stored but still
		/// checked for null first.
		/// </summary>
		public InteractiveTextElement( IInspectionPlanLookupService inspectionPlanLookupService, IGaugeService gaugeService, IElementStyleProvider elementStyleProvider, ILabelDataConditionResolver labelDataConditionResolver )
			: base( new UnitSize(35, 6, PageUnit.Mm), AllowedTransformation.Location | AllowedTransformation.Size ) {
			if( gaugeService == null ) {
				throw new ArgumentNullException( nameof( gaugeService ) );
			}

			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException( nameof( inspectionPlanLookupService ) );
			_ElementStyleProvider = elementStyleProvider ?? throw new ArgumentNullException( nameof( elementStyleProvider ) );
			_LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException( nameof( labelDataConditionResolver ) );
			GaugeParameters = new GaugeParameters( gaugeService );
			// Changes inside GaugeParameters are re-raised as changes of this element, using the
			// inner property name.
			GaugeParameters.PropertyChanged += ( sender, args ) => OnChanged( args.PropertyName );
			Border = DefaultBorder;
			// The Text setter runs TryLoadWritableVarValue here. The formatter is still null at
			// this point, so UpdateValue takes the plain ToString or catalog path.
			Text = DisplayName;
			SupportsHyperRefs = false;

			// initialize formatter
			_LabelDataFormatter = new DefaultLabelDataFormatter();
		}

		/// <summary>
		/// Occurs when writing the value was not successful.
		/// </summary>
		public event EventHandler<WriteErrorEventArgs>? WriteError;

		/// <summary>
		/// Occurs when writing the value was successful.
		/// </summary>
		public event EventHandler<EventArgs>? WriteSuccess;

		/// <inheritdoc />
		public override bool TabStopEnabled { get; } = true;

		/// <inheritdoc />
		public override bool AllowDesignTimeInterAction { get; }

		/// <inheritdoc />
		public override MeasurementDataType RequestedMeasurementDataOnUpdate
			=> MeasurementDataTypeHelper.GetHighestValue( BackgroundStyle.UpdateRequestMeasurementDataType, base.RequestedMeasurementDataOnUpdate );

		/// <inheritdoc />
		public override string Description
			=> CalculatedValue as string ?? Text ?? "";

		/// <summary>
		/// The padding
		/// </summary>
		[EditorProperty]
		[I18NName( "Prop.Padding", typeof( Label.LabelElement ) )]
		[I18NDescription( "Padding", typeof( Label.LabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		public Padding Padding {
			get => _Padding;

			// A null padding is stored as Padding.Empty, so the getter never returns null.
			set => Set( ref _Padding, value ?? Padding.Empty );
		}

        /// <summary>
        /// Indicated wether wordwrapping is allowed when displaying the text in this element.
        /// </summary>
        [EditorProperty]
        [I18NName( "Prop.WrapText", typeof( InteractiveTextElement ) )]
        [I18NDescription( "WrapText", typeof( InteractiveTextElement ) )]
        [I18NCategory( "General", typeof( WellKnownCategories ) )]
        public bool WrapText {
            get => _WrapText;

            set => Set( ref _WrapText, value );
        }

        /// <summary>
        /// Indicated wether multi-line editing is enabled when editing the text in this element.
        /// </summary>
        [EditorProperty]
        [I18NName( "Prop.AcceptsReturn", typeof( InteractiveTextElement ) )]
        [I18NDescription( "AcceptsReturn", typeof( InteractiveTextElement ) )]
        [I18NCategory( "General", typeof( WellKnownCategories ) )]
        public bool AcceptsReturn {
            get => _AcceptsReturn;

            set => Set( ref _AcceptsReturn, value );
        }

        /// <summary>
        /// Indicated wether a tab character is allowed when editing the text in this element.
        /// </summary>
        [EditorProperty]
        [I18NName( "Prop.AcceptsTab", typeof( InteractiveTextElement ) )]
        [I18NDescription( "AcceptsTab", typeof( InteractiveTextElement ) )]
        [I18NCategory( "General", typeof( WellKnownCategories ) )]
        public bool AcceptsTab {
            get => _AcceptsTab;

            set => Set( ref _AcceptsTab, value );
        }

		/// <summary>
		/// The parameters used for gauge integration.
		/// </summary>
		[EditorProperty( EntryType = EditorPropertyEntryType.None )]
		[I18NName( "Prop.GaugeParameters", typeof( InteractiveTextElement ) )]
		[I18NDescription( "GaugeParameters", typeof( InteractiveTextElement ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public GaugeParameters GaugeParameters { get; }

        /// <summary>
		/// Indicates that the expression of this element is invalid.
		/// </summary>
		public bool HasInvalidExpression {
			get => _HasInvalidExpression;
			// Private setter; only TryLoadWritableVarValue changes it, according to whether
			// evaluating Text threw a LanguageException.
			private set => Set( ref _HasInvalidExpression, value );
		}

		/// <inheritdoc />
		protected override void DoUpdateData() {
			// Each data update re-evaluates the expression after the base update, so Value follows
			// the current measurement data.
			base.DoUpdateData();
			TryLoadWritableVarValue();
		}

        /// <summary>
        /// Without a page or report, no evaluation context exists and null is returned. Otherwise
        /// Text is parsed and evaluated as an expression in the current culture. It can throw a
        /// LanguageException, which callers handle.
        /// </summary>
        private object? GetSystemVarRawValue() {
			if( Page?.Report == null ) {
				return null;
			}

            return SystemExpressionEngine.ThreadInstance.ParseAndEval( Page.Report.SystemInformation, new PiWebSystemVarUserData( this ), Text, new FormatInformations( CultureInfo.CurrentCulture ) );
		}

		/// <inheritdoc />
		protected override void AddDependentVariables( ICollection<string> dependentVariables ) {
			base.AddDependentVariables( dependentVariables );

			// The Text expression is registered as a dependency so changes to its variable trigger
			// updates; an empty Text adds nothing.
			if( string.IsNullOrEmpty( Text ) == false ) {
				dependentVariables.Add( Text );
			}
		}

		/// <inheritdoc />
		protected override void UpdateDependentVariables( Version version ) {
			base.UpdateDependentVariables( version );
			// Writes the field directly, so rewriting the expression for a newer version neither
			// re-evaluates it nor raises a Text change.
			_Text = SystemVarConverter.UpdateExpression( _Text, version );
		}

		/// <summary>
		/// If Text names a writable variable, its evaluated value becomes CalculatedValue. A
		/// LanguageException yields DBNull and marks the expression invalid; other exceptions
		/// propagate. Otherwise the literal text is used. Both paths end in UpdateValue.
		/// </summary>
		private void TryLoadWritableVarValue() {
			if( SystemVarHelper.GetVariable( this ) is IWritableSystemVar ) {
				try {
                    CalculatedValue = GetSystemVarRawValue();
					HasInvalidExpression = false;
				}
				catch( LanguageException ) {
					CalculatedValue = DBNull.Value;
					HasInvalidExpression = true;
				}
			}
			else {
				// do not try resolve variable. Just display computed value
				CalculatedValue = _Text;
			}

			UpdateValue();
		}

		/// <summary>
		/// Called by the Value setter. Without a writable variable, the typed string replaces both
		/// the stored text and CalculatedValue through the field, which bypasses the Text setter,
		/// so no re-evaluation or Text change event occurs.
		/// </summary>
		private void UpdateAndWriteValue( string value ) {
			IWritableSystemVar? systemVar = SystemVarHelper.GetVariable( this ) as IWritableSystemVar;
			if( systemVar == null ) {
                CalculatedValue = _Text = value;
				return;
			}
			
            try {
                object? curVal = GetSystemVarRawValue();
                // The current value is read first to decide how to write. A
                // CatalogEntryDescription, or the absence of a formatter, writes the raw string.
                // Otherwise the formatter parses the text into a typed value, and an empty string
                // writes null.
                if( Formatter != null && curVal is not CatalogEntryDescription ) {
					object? newValue = string.IsNullOrEmpty( value ) ? null : Formatter.ParseValue( value, CultureInfo.CurrentCulture, null );
					systemVar.SetRawValue( this, newValue );
				}
				else {
					systemVar.SetRawValue( this, value );
				}

                // Re-reading after the write makes CalculatedValue reflect what the variable
                // actually holds, not the typed text.
                CalculatedValue = GetSystemVarRawValue();
				WriteSuccess?.Invoke( this, EventArgs.Empty );
			}
			catch( Exception e ) {
				// Any exception from parsing, writing or re-reading is reported only through
				// WriteError with its message; CalculatedValue keeps its previous value.
				WriteError?.Invoke( this, new WriteErrorEventArgs( e.Message ) );
			}
		}

		/// <inheritdoc />
		protected override void RenderBorder( DrawingContext dc, ReportRenderOptions renderOptions ) { }

		/// <inheritdoc />
		protected override void RenderBackground( DrawingContext dc, ReportRenderOptions renderOptions ) { }

		/// <summary>
		/// Edits inside the current style object are re-raised as a change of the BackgroundStyle
		/// property.
		/// </summary>
		private void BackgroundStyle_Changed( object? sender, PropertyChangedEventArgs e ) => OnChanged( nameof( BackgroundStyle ) );

		/// <inheritdoc />
		public override void Serialize( IWritableNode node ) {
			// The base element writes its own nodes first; Deserialize mirrors this by letting the
			// base try each node before this class does.
			base.Serialize( node );

			if( string.IsNullOrEmpty( Text ) == false ) {
				node.WriteStringElement( nameof( Text ), Text );
			}
			// TopLeft is omitted because BeginDeserialization resets alignment to TopLeft, so a
			// missing node reads back as the same value.
			if( TextAlignment != ContentAlignment.TopLeft ) {
				node.WriteEnumElement( nameof(TextAlignment), TextAlignment );
			}

			// Font and GaugeParameters are always written, unlike the optional settings around
			// them.
			node.PushNode( "FontStyle" );
			Font.Serialize( node );
			node.PopNode();

            // The three flags are written only when true; BeginDeserialization resets them to
            // false, which restores the omitted values.
            if( AcceptsTab ) {
                node.WriteBooleanElement(nameof(AcceptsTab), AcceptsTab);
            }
            if( AcceptsReturn ) {
                node.WriteBooleanElement(nameof(AcceptsReturn), AcceptsReturn);
            }
            if( WrapText ) {
                node.WriteBooleanElement(nameof(WrapText), WrapText);
			}
			// Type info goes before the content so Deserialize can create the matching style
			// subclass with CreateObjectFromTypeInfo.
			if( BackgroundStyle is not DefaultBackgroundStyle ) {
				node.PushNode( nameof(BackgroundStyle) );
				node.WriteTypeInfo( BackgroundStyle );
				BackgroundStyle.Serialize( node );
				node.PopNode();
			}
			// A DefaultLabelDataFormatter without style is not written; EndDeserialization
			// recreates one when no formatter was read.
			if( Formatter != null ) {
				// omit default formatter without style
				if( !( Formatter is DefaultLabelDataFormatter ) || Formatter.AppliesStyle ) {
					node.PushNode( "Formatter" );
					node.WriteTypeInfo( Formatter );
					Formatter.Serialize( node );
					node.PopNode();
				}
			}

			node.PushNode( "GaugeParameters" );
			GaugeParameters.Serialize( node );
			node.PopNode();

			// An empty padding is omitted because BeginDeserialization resets padding to
			// Padding.Empty.
			if( !Padding.Equals( Padding.Empty ) ) {
				node.PushNode( "Padding" );
				Padding.Serialize( node );
				node.PopNode();
			}
			if( string.IsNullOrWhiteSpace( Name ) == false ) {
				node.WriteStringElement( nameof(Name), Name );
			}
		}

		/// <inheritdoc />
		public override bool Deserialize( IReadableNode node ) {
			// True means the base class consumed the node.
			if( base.Deserialize( node ) ) {
				return true;
			}

			switch( node.Name ) {
				case "Text":
                    // Fields are set directly so loading neither evaluates expressions nor raises
                    // change events.
                    _Text = node.ReadStringElement();
					return true;
				case nameof(TextAlignment):
					_TextAlignment = node.ReadEnumElement<ContentAlignment>();
					return true;
				case "FontStyle":
					_Font = FontStyle.Deserialize( node );
					return true;
                case "AcceptsTab":
                    _AcceptsTab = node.ReadBooleanElement();
                    return true;
                case "AcceptsReturn":
                    _AcceptsReturn = node.ReadBooleanElement();
                    return true;
                case "WrapText":
                    _WrapText = node.ReadBooleanElement();
                    return true;
				case "Formatter":
					// The node's type info picks the formatter subclass, which then reads its own
					// content.
					LabelDataFormatter formatter = (LabelDataFormatter)node.CreateObjectFromTypeInfo()!;
					if( formatter != null ) {
						node.Deserialize( formatter );
						// Assigning through the property clears _ResultFormat and CalculatedValue
						// and raises a Formatter change.
						Formatter = formatter;
					}
					return true;
                case nameof(BackgroundStyle):
                    BackgroundStyle style = (BackgroundStyle)node.CreateObjectFromTypeInfo()!;
                    if( style != null ) {
                        node.Deserialize( style );
                        // The setter stores a clone and subscribes to its changes, so the
                        // deserialized instance itself is not kept.
                        BackgroundStyle = style;
                    }
                    return true;
				case nameof(Name):
					_Name = node.ReadStringElement();
					return true;
				case nameof(Padding):
					_Padding = Padding.Deserialize( node );
					return true;
				// A boolean Visibility node becomes a fixed Visible value, and expression-based
				// visibility is turned off.
				case "Visibility":
					bool val = node.ReadBooleanElement();
					Visible.Value = val;
					Visible.UseExpression = false;
					return true;
				case "GaugeParameters":
					node.Deserialize( GaugeParameters );
					return true;
				// legacy gauge parameters that had been formerly serialized in this element
				case "UseGaugeReader":
				case "GaugeChannel":
				case "UseTrigger":
				case "RequireFocus":
				case "AdvanceFocus":
				case "HandHeldGaugeDevice":
				case "COM-Port":
				case "DeviceName":
					GaugeParameters.Deserialize( node );
					return true;

			}

			// False tells the caller that neither the base class nor this class recognized the
			// node.
			return false;
		}

		/// <inheritdoc />
		public override void BeginDeserialization( Version version ) {
			// The resets define what a missing node means, and Serialize omits exactly those
			// values. They differ from the constructor defaults: TopLeft instead of MiddleLeft,
			// and empty padding instead of 0.7 mm.
			base.BeginDeserialization( version );
			_Padding = Padding.Empty;
			_LabelDataFormatter = null;
			if( _BackgroundStyle != null ) {
				// Unsubscribe before dropping the old style so it no longer raises changes on this
				// element.
				_BackgroundStyle.Changed -= BackgroundStyle_Changed;
			}
			_BackgroundStyle = null;
			_Text = "";
			CalculatedValue = null;
			_Value = "";
			_Name = string.Empty;
            _ValueInitialized = false;
			_TextAlignment = ContentAlignment.TopLeft;
            _AcceptsTab = false;
            _AcceptsReturn = false;
            _WrapText = false;
		}

		/// <inheritdoc />
		public override void EndDeserialization( Version version ) {
			base.EndDeserialization( version );
			// legacy: adapt border width and padding
			if( version < new Version( 6, 4 ) ) {
				const double legacyPadWidth = 0.7; // label padding in millimeters
				// A width of exactly 1 becomes a 0.1 mm hairline. Any other width is converted
				// from 1/96-inch units to millimeters; for example, 2 gives 2 × 25.4 / 96 ≈ 0.529
				// mm.
				double borderWidthMm = ( ( Border.Pen.Width.IsEqualTo( 1.0, 0.0001 ) ) ? // legacy border width of exactly 1 is interpreted as hairline
					0.1 : Border.Pen.Width * ( 25.4 / 96.0 ) );
				Border = new BorderStyle( Border.Type, new PenStyle( Border.Pen.Color, borderWidthMm, Border.Pen.DashStyle ) );
				UnitValue legacyPad = new UnitValue( legacyPadWidth, PageUnit.Mm );
				// Adds 0.7 mm to each side; a file with no Padding node ends up with 0.7 mm
				// everywhere, the same as the constructor default.
				_Padding = new Padding( _Padding.Left + legacyPad, _Padding.Top + legacyPad, _Padding.Right + legacyPad, _Padding.Bottom + legacyPad );
			}

			// we do not deserialize default labeldataformatter
			if( Formatter == null ) {
				// Restores the default formatter that Serialize left out, so Formatter is non-null
				// after loading.
				Formatter = new DefaultLabelDataFormatter();
			}
		}

		/// <inheritdoc />
		public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors ) {
            // Positions order properties within their category: Text comes first among the general
            // entries and Name goes last at 100. Border, BackgroundStyle, Font, TextAlignment,
            // Padding and Formatter sit at 1, 2, 10, 11, 12 and 13 in Appearance.
            base.AdjustProperties( propertyDescriptors );

			const int elementIndex = 1;
			const int appearanceIndex = 1;
            propertyDescriptors["Text"].EditorProperties.Position = elementIndex;
            propertyDescriptors["AcceptsReturn"].EditorProperties.Position = elementIndex + 9;
            propertyDescriptors["WrapText"].EditorProperties.Position = elementIndex + 10;
            propertyDescriptors["AcceptsTab"].EditorProperties.Position = elementIndex + 11;
            propertyDescriptors["Name"].EditorProperties.Position = 100;

			propertyDescriptors["Border"].EditorProperties.Position = appearanceIndex;
			propertyDescriptors["BackgroundStyle"].EditorProperties.Position = appearanceIndex + 1;
			propertyDescriptors["Font"].EditorProperties.Position = appearanceIndex + 9;
			propertyDescriptors["TextAlignment"].EditorProperties.Position = appearanceIndex + 10;
			propertyDescriptors["Padding"].EditorProperties.Position = appearanceIndex + 11;
			propertyDescriptors["Formatter"].EditorProperties.Position = appearanceIndex + 12;
			// remove background brush
			propertyDescriptors.Remove( "BackgroundBrush" );

			// A second descriptor bound to the same Formatter property opens the conditional
			// formatter editor in a popup at position 14. The instance resolver is supplied as a
			// lambda, so it is looked up only when the editor needs it and the element may still
			// lack a page.
			propertyDescriptors["ConditionalLabelDataFormatter"] = new PropertyDescriptor( "Formatter", typeof(LabelDataFormatter) ) {
				Name = ResourceHelper.Get<Label.LabelElement>( "Prop.ConditionalFormatter" ),
				Description = ResourceHelper.Get<Label.LabelElement>( "ConditionalFormatter" ),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new EditorPropertyAttribute {
					PresenterType = typeof( ConditionalLabelDataFormatterPropertyViewModel ),
					Position = propertyDescriptors["Formatter"].EditorProperties.Position + 1,
					EntryType = EditorPropertyEntryType.EditWithPopup
				},
				Metadata = new ConditionalLabelDataFormatterPropertyMetaData( _LabelDataConditionResolver, () => Page?.Report?.ServiceContainer.InstanceResolver )
			};
		}

		/// <inheritdoc />
		public ConditionTargetFormat? GetResultFormat() => _ResultFormat;

		#region Value

		/// <summary>
		/// This event is fired when the value of this label element was updated.
		/// </summary>
		public event EventHandler ValueUpdated;      

		/// <summary>
		/// The label data formatter. Type is an instance of <see cref="LabelDataFormatter"/>
		/// </summary>
		[I18NName( "Prop.Formatter", typeof( Label.LabelElement ) )]
		[I18NDescription("Formatter", typeof( Label.LabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty( CanCollapseChildren = false )]
		public LabelDataFormatter Formatter {
			get => _LabelDataFormatter;
			// There is no equality check, so every assignment drops the cached result format and
			// calculated value and raises a change. Until the next load, UpdateValue formats a
			// null CalculatedValue to an empty string.
			set {
				// remove value and force to re-calculate 
                _ResultFormat = null;
				_LabelDataFormatter = value;
                CalculatedValue = null;
				OnChanged( nameof(Formatter) );
			}
		}

		/// <summary>
		/// The background style.
		/// </summary>
		[I18NName( "Prop.BackgroundStyle", typeof( Label.LabelElement ) )]
		[I18NDescription( "BackgroundStyle", typeof( Label.LabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty()]
		[Style( true )]
		public BackgroundStyle BackgroundStyle {
			// Never returns null; when nothing is stored, each read creates a new
			// DefaultBackgroundStyle.
			get => _BackgroundStyle ?? new DefaultBackgroundStyle();
			set {
				// The comparison is against the getter, which can be a new default instance, not
				// the stored field.
				if( value == BackgroundStyle ) {
					return;
				}

				if( _BackgroundStyle != null ) {
					_BackgroundStyle.Changed -= BackgroundStyle_Changed;
				}

				// Null or any default style becomes a new DefaultBackgroundStyle without a
				// subscription, since only custom styles are watched.
				if( value == null || value is DefaultBackgroundStyle ) {
					_BackgroundStyle = new DefaultBackgroundStyle();
				}
				else {
					_BackgroundStyle = InMemorySnapshot.Clone( value );
					_BackgroundStyle.Changed += BackgroundStyle_Changed;
				}
				// The cached element style is discarded so the next read is built from the new
				// definition.
				ResetElementBackgroundStyle();
				OnChanged( nameof(BackgroundStyle) );
			}
		}

		/// <inheritdoc />
		public ElementBackgroundStyle ElementBackgroundStyle => GetElementBackgroundStyle();

		/// <summary>
		/// Disposes the cached style and raises ElementBackgroundStyle only if one existed, so
		/// repeated resets stay silent.
		/// </summary>
		private void ResetElementBackgroundStyle() {
			if( _ElementBackgroundStyle != null ) {
				_ElementBackgroundStyle.Dispose();
				_ElementBackgroundStyle = null;
				OnChanged( nameof(ElementBackgroundStyle) );
			}
		}

		private ElementBackgroundStyle GetElementBackgroundStyle() {
			if( _ElementBackgroundStyle != null ) {
				return _ElementBackgroundStyle;
			}

			// A conditional result format that lists BackgroundStyle among its properties
			// overrides the element's own style; otherwise the configured style is used. The
			// result is cached until the next reset.
			BackgroundStyle styleDef = _ResultFormat != null && _ResultFormat.Properties.Contains( nameof(BackgroundStyle) ) ? _ResultFormat.ResultingBackgroundStyle : BackgroundStyle;
			ElementBackgroundStyle elementBackgroundStyle = _ElementStyleProvider.CreateStyle( styleDef );
			_ElementBackgroundStyle = elementBackgroundStyle;
			return elementBackgroundStyle;
		}

		/// <inheritdoc />
		public LabelSizeMode AutoSizeMode => LabelSizeMode.None;

		/// <summary>
		/// The label text
		/// </summary>
		[I18NName( "Prop.Text", typeof( Label.LabelElement) )]
		[I18NDescription( "Text", typeof( Label.LabelElement) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( PresenterType = typeof( FormulaPropertyViewModel ) )]
        [FormulaPropertyMetadata( ShowOnlyWritableVariables = true, HasMultilineSupport = true, AutoGrow = true )]
		public string Text {
			get => _Text;
			set {
				// Setting the same text does nothing. Otherwise the value is re-evaluated before
				// the change event, so listeners already see the new Value.
				if( value != _Text ) {
					_Text = value;
					TryLoadWritableVarValue();
					OnChanged( nameof(Text) );
				}
			}
		}

        /// <summary>
        /// The element name.
        /// </summary>
        [I18NName( "Prop.Name", typeof( InteractiveTextElement ) )]
        [I18NDescription( "Name", typeof( InteractiveTextElement ) )]
        [I18NCategory( "General", typeof( WellKnownCategories ) )]
        [EditorProperty( PresenterType = typeof( ElementNamePropertyViewModel ) )]
        public string Name {
            get => _Name;

            set => Set( ref _Name, value );
        }

        /// <summary>
        /// The resolved variable's calculated value, the value is either set by <see cref="UpdateAndWriteValue"/> or assigned from the <see cref="Text"/>.
		/// Type is either a <see cref="PiWeb.Api.DataService.Rest.CatalogEntry"/>, <see cref="string"/> or <see cref="DBNull"/>.
        /// </summary>
        public object? CalculatedValue { get; private set; } = DBNull.Value;

		/// <summary>
		/// Get  Value.
		/// </summary>
		public string Value {
			get {
                // The first read triggers loading and formatting when no UpdateValue has run since
                // construction or deserialization.
                if(_ValueInitialized == false) {
					TryLoadWritableVarValue();
				}
				return _Value;
			}
			set {
				// Reads are formatted display text, but writes go through UpdateAndWriteValue,
				// which may parse and store the value in the variable.
				UpdateAndWriteValue( value );
			}
		}

		/// <summary>
		/// Font style.
		/// </summary>
		[I18NName( "Prop.Font", typeof( Label.LabelElement ) )]
		[I18NDescription( "Font", typeof( Label.LabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty()]
		[ConditionalStyle]
		[Style( false )]
		public FontStyle Font {
			get => _Font;
			set {
				// Compared with Equals, so an equal font instance does not raise a change.
				if( !Equals( _Font, value ) ) {
					_Font = value;
					OnChanged( nameof(Font) );
				}
			}
		}

		/// <summary>
		/// The text alignment.
		/// </summary>
		[I18NName( "Prop.TextAlignment", typeof( Label.LabelElement ) )]
		[I18NDescription( "TextAlignment", typeof( Label.LabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty()]
		[Style( false )]
		public ContentAlignment TextAlignment {
			get => _TextAlignment;
			set {
				if( _TextAlignment == value ) {
					return;
				}

				_TextAlignment = value;
				OnChanged( nameof(TextAlignment) );
			}
		}

		/// <summary>
		/// Indicated wether the Value was previously calculated and is up-to-date
		/// </summary>
		public bool IsValueCalculated { get; private set; }

		/// <summary>
		/// Call to update the value even if variable has not changed (e.g. after update of dependent variables);
		/// </summary>
		public void UpdateValue() {
			// The formatter gets the first chance. If it is missing, skips a null value, or
			// returns null from TryFormat, the fallback applies: a CatalogEntry uses its
			// description for the configured catalog attributes, and anything else uses ToString,
			// so DBNull and null give an empty string.
			_Value = null;
			if( Formatter != null ) {
                _Value = CalculatedValue != null ? Formatter.TryFormat( CalculatedValue, CultureInfo.CurrentCulture, null ) : null;
                // A styling formatter also computes the conditional format, even for a null value,
                // and drops the cached background so GetElementBackgroundStyle picks up the new
                // format.
                if( Formatter.AppliesStyle ) {
					_ResultFormat = Formatter.ApplyStyle( CalculatedValue, this, new FormatInformations( CultureInfo.CurrentCulture ) );
					ResetElementBackgroundStyle();
				}
			}

			if( _Value == null ) {
                if(CalculatedValue is CatalogEntry catalogEntry) {
					_Value = catalogEntry.GetDescription( _InspectionPlanLookupService.Configuration?.CatalogAttributes );
				}
				else {
					_Value = CalculatedValue?.ToString() ?? "";
				}
			}

            // Both flags are set before ValueUpdated fires, so handlers reading Value do not
            // trigger another load.
            IsValueCalculated = true;
			_ValueInitialized = true;
            ValueUpdated?.Invoke( this, EventArgs.Empty );
		}

        #endregion

        /// <summary>
        /// Aliases Text, so assigning it re-evaluates the variable and raises a Text change.
        /// </summary>
        public string PrimaryVariable {
			get => Text;
			set => Text = value;
		}
    }
}
