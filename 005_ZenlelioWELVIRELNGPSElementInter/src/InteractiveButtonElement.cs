/*
 * Implements a clickable button element whose caption comes from a formula in Text. UpdateValue is
 * the single evaluation path: it runs the system expression engine and stores the result in
 * CalculatedValue and Value. It runs lazily from the Value getter, or eagerly from DoUpdateData,
 * and it raises ValueUpdated each time it runs. Persistence follows a fixed order:
 * BeginDeserialization resets the defaults, Deserialize reads the child nodes, and
 * EndDeserialization adjusts files older than 6.0. Label members that the button does not use
 * (Name, BackgroundStyle, Formatter, AutoSizeMode) return fixed values, so the button can be
 * handled as an ILabelElement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Media;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements
{
	[Icon(typeof (InteractiveButtonElement))]
	[Floaty(typeof (LabelElementFloatyView), typeof (LabelElementFloatyViewModel))]
	[I18NTooltip("Tooltip", typeof (InteractiveButtonElement))]
	[I18NDescription("Description", typeof (InteractiveButtonElement))]
	[InteractivePresentation(typeof (InteractiveButtonElementViewModel))]
	public class InteractiveButtonElement : InteractiveElement, ILabelElement
	{
		#region private fields

		/// <summary>
		/// Set by UpdateValue: true after the engine throws LanguageException for Text, false after
		/// a successful evaluation. It is left unchanged when no evaluation runs because there is
		/// no report or Text is null.
		/// </summary>
		private bool _HasInvalidExpression;

		#region label properties

		private string _Text;

		/// <summary>
		/// DBNull.Value means the value has not been calculated yet, which keeps it apart from a
		/// formula that evaluated to null. CalculatedValue returns null for this marker.
		/// </summary>
		private object _CalculatedValue = DBNull.Value;
		private string _Value = "";
		/// <summary>
		/// Stays false until UpdateValue runs, and the Value getter checks it to evaluate on the
		/// first read. BeginDeserialization clears it again so that a loaded formula is
		/// re-evaluated.
		/// </summary>
		private bool _ValueInitialized;
		private FontStyle _Font = FontStyle.DefaultFontStyle;
		private readonly BackgroundStyle _BackgroundStyle = new DefaultBackgroundStyle();
		private ContentAlignment _TextAlignment = ContentAlignment.MiddleCenter;
		private bool _WordWrap = true;

		#endregion

		#endregion

		#region ctor

		public InteractiveButtonElement() 
			: base(new UnitSize(25, 6, PageUnit.Mm), AllowedTransformation.All)
		{
			// A new button starts with its DisplayName as the caption formula.
			Text = DisplayName;
		}

		#endregion

		public override bool TabStopEnabled { get; } = true;

		#region public properties

		/// <summary>
		/// This property has no initializer and no setter, so it reports false.
		/// </summary>
		public override bool AllowDesignTimeInterAction { get; }
		[Browsable(false)]
		public override bool NeedBorder => false;

		/// <summary>
		/// Returns the raw formula in Text, not the evaluated Value, and returns "" when Text is
		/// null.
		/// </summary>
		public override string Description => _Text ?? "";
		[Style(false)]
		[I18NName("Prop.WordWrap", typeof (InteractiveButtonElement))]
		[I18NDescription("WordWrap", typeof (InteractiveButtonElement))]
		[I18NCategory("General", typeof (WellKnownCategories))]
		[DefaultValue(true)]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool WordWrap
		{
			get => _WordWrap;
			set
			{
				if (_WordWrap != value)
				{
					_WordWrap = value;
					OnChanged(nameof(WordWrap));
				}
			}
		}

	    public bool HasInvalidExpression
	    {
	        get => _HasInvalidExpression;
	        private set => Set(ref _HasInvalidExpression, value);
	    }

	    #endregion

		#region element persistence

		/// <summary>
		/// Only values that differ from the defaults are written: Text when it is non-empty, and
		/// WordWrap only when it is false. TextAlignment is always written. A missing node is read
		/// back as the default set in BeginDeserialization.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			if (!string.IsNullOrEmpty(Text))
			{
				node.WriteStringElement("Text", Text);
			}
			node.WriteEnumElement("TextAlignment", TextAlignment);
			if (!WordWrap)
			{
				node.WriteBooleanElement("WordWrap", false);
			}
            
			if (_Font != null)
			{
				node.PushNode("FontStyle");
				_Font.Serialize(node);
				node.PopNode();
			}
		}

		/// <summary>
		/// The base class handles the node first, and true means the node was consumed. The fields
		/// are assigned directly here, so OnChanged is not raised and the cached Value is not
		/// refreshed.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case "Text":
					_Text = node.ReadStringElement();
				    return true;
				case "FontStyle":
					_Font = FontStyle.Deserialize(node);
                    return true;
                case "TextAlignment":
					_TextAlignment = node.ReadEnumElement<ContentAlignment>();
                    return true;
                case "WordWrap":
					_WordWrap = node.ReadBooleanElement();
                    return true;
			}

			return false;
		}

		/// <summary>
		/// Restores the defaults that Serialize leaves out, so a file without a given node loads as
		/// Text null, alignment MiddleCenter and WordWrap true.
		/// </summary>
		public override void BeginDeserialization(Version version)
		{
			base.BeginDeserialization(version);

			_Text = null;
			_CalculatedValue = DBNull.Value;
			_Value = "";
			_ValueInitialized = false;
			_TextAlignment = ContentAlignment.MiddleCenter;
			_WordWrap = true;
		}


		/// <summary>
		/// Files older than 6.0 always get WordWrap off. If the evaluated caption ends in
		/// whitespace and its width, trailing whitespace included, exceeds the element width in mm
		/// minus 3, the alignment becomes MiddleLeft. For example, on a 25 mm wide button a width
		/// of 23 is greater than 22, so the text is left-aligned. Reading Value here triggers
		/// evaluation.
		/// </summary>
		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);
			if (version < new Version(6, 0))
			{
				_WordWrap = false;
				// Calling TrimEnd with an empty array strips whitespace, so the two lengths differ
				// only when the caption ends in whitespace.
				if (Value.Length != Value.TrimEnd(Array.Empty<char>()).Length)
				{
					var formattedText = Font.CreateFormattedText(Value);
					const int breakOut = 3;
					if (formattedText.WidthIncludingTrailingWhitespace > (Transform.Size.AsMm.Width - breakOut))
					{
						_TextAlignment = ContentAlignment.MiddleLeft;
					}
				}
			}
		}

		#endregion

		#region element protected methods

		/// <summary>
		/// Sets the property grid order in two runs of positions 1 to 3, one for HyperRef, Text and
		/// WordWrap and one for Border, Font and TextAlignment. It also hides BackgroundBrush and
		/// moves HyperRef into the General category.
		/// </summary>
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
            base.AdjustProperties(propertyDescriptors);

		    propertyDescriptors[nameof(HyperRef)].EditorProperties.Position = 1;
		    propertyDescriptors[nameof(Text)].EditorProperties.Position = 2;
		    propertyDescriptors[nameof(WordWrap)].EditorProperties.Position = 3;
		    propertyDescriptors[nameof(Border)].EditorProperties.Position = 1;
		    propertyDescriptors[nameof(Font)].EditorProperties.Position = 2;
                       
		    propertyDescriptors[nameof(TextAlignment)].EditorProperties.Position = 3;
		    

		    propertyDescriptors.Remove(nameof(BackgroundBrush));

		    propertyDescriptors[nameof(HyperRef)].Category = WellKnownCategories.General;
		}

		protected override void DoUpdateData()
		{
			base.DoUpdateData();

			// The value is refreshed here when a hyperlink target or a caption is set, as the
			// caption formula may use the data; otherwise it is evaluated lazily through Value.
			if (HyperRef.Length > 0 || !string.IsNullOrEmpty(Text))
			{
				UpdateValue();
			}
		}
        
		/// <summary>
		/// The whole Text formula string is added as a single dependency entry.
		/// </summary>
		protected override void AddDependentVariables(ICollection<string> dependentVariables)
		{
			base.AddDependentVariables(dependentVariables);

			if (!string.IsNullOrEmpty(Text))
			{
				dependentVariables.Add(Text);
			}
		}

		protected override void UpdateDependentVariables(Version version)
		{
			base.UpdateDependentVariables(version);

			// The stored formula is rewritten by SystemVarConverter for the file version being
			// loaded.
			_Text = SystemVarConverter.UpdateExpression(_Text, version);
		}

        [Browsable(false)]
        public string Name
        {
            // The name is always empty, and the setter discards whatever it is given.
            get => string.Empty;
            set { }
        }

        public LabelSizeMode AutoSizeMode => LabelSizeMode.None;

        [I18NName("Prop.Text", typeof (LabelElement))]
        [I18NDescription("Text", typeof (LabelElement))]
		[I18NCategory("General", typeof (WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
		public string Text
        {
			get => _Text;
			set
            {
				if (_Text != value)
                {
					_Text = value;
					OnChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// The first read evaluates the formula. Later reads return the cached string until
        /// UpdateValue runs again.
        /// </summary>
        public string Value
		{
			get
			{
				if (!_ValueInitialized)
				{
					UpdateValue();
				}
				return _Value;
			}
		}

		public object CalculatedValue
		{
			get
			{
				if (_CalculatedValue != DBNull.Value)
				{
					return _CalculatedValue;
				}
				return null;
			}
		}
        
		[Style(false)]
		[ConditionalStyle]
		[I18NName("Prop.Font", typeof (LabelElement))]
		[I18NDescription("Font", typeof (LabelElement))]
		[I18NCategory("Appearance", typeof (WellKnownCategories))]
		[EditorProperty]
		public FontStyle Font
		{
			get => _Font;
            set
			{
				// The static Equals handles null on either side.
				if (!Equals(_Font, value))
				{
					_Font = value;
					OnChanged(nameof(Font));
				}
			}
		}

		public BackgroundStyle BackgroundStyle
		{
			get => _BackgroundStyle;
            // The setter discards its input, so the default background stays fixed.
            set { }
		}
        
		[Style(false)]
		[I18NName("Prop.TextAlignment", typeof (LabelElement))]
		[I18NDescription("TextAlignment", typeof (LabelElement))]
		[I18NCategory("Appearance", typeof (WellKnownCategories))]
		[DefaultValue(ContentAlignment.MiddleCenter)]
		[EditorProperty]
		public ContentAlignment TextAlignment
		{
			get => _TextAlignment;
			set
			{
				if (_TextAlignment != value)
				{
					_TextAlignment = value;
					OnChanged(nameof(TextAlignment));
				}
			}
		}

		public LabelDataFormatter Formatter => null;

		public bool IsValueCalculated { get; private set; }

		/// <summary>
		/// Without a page that has a report, or when Text is null, the raw Text is used as the
		/// result unevaluated. For example, a null Text gives CalculatedValue null and Value "".
		/// </summary>
		public void UpdateValue()
		{
			object calculatedValue = _Text;
			if (Page?.Report != null && _Text != null)
			{
				try
				{
                    SystemVar type;
                    calculatedValue = SystemExpressionEngine.ThreadInstance.ParseAndEval(Page.Report.SystemInformation, new PiWebSystemVarUserData(this), _Text, out type);
				    HasInvalidExpression = false;
				}
				catch (LanguageException)
				{
					// A formula that fails to parse or evaluate yields null and therefore an empty
					// Value.
					calculatedValue = null;
				    HasInvalidExpression = true;
				}
			}

			_CalculatedValue = calculatedValue;
			_Value = _CalculatedValue?.ToString() ?? "";
			IsValueCalculated = true;

			_ValueInitialized = true;
		
			// Raised after every run, including runs where evaluation failed.
			ValueUpdated?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler ValueUpdated;

		#endregion
	}
}
