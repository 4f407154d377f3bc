// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor.ExpressionEditor: a text
// editor for expressions; it holds the text editor and the generators that complete, color and mark the text.
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public class ExpressionEditor : Control
	{
		#region dependency properties

		public static readonly DependencyProperty ExpressionProperty =
			DependencyProperty.Register(nameof(Expression), typeof(string), typeof(ExpressionEditor), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnExpressionChanged));

		public static readonly DependencyProperty AutoCompletionGeneratorProperty =
			DependencyProperty.Register(nameof(AutoCompletionGenerator), typeof(IAutoCompletionGenerator), typeof(ExpressionEditor));

		public static readonly DependencyProperty HighlightingDefinitionProperty =
			DependencyProperty.Register(nameof(HighlightingDefinition), typeof(IHighlightingDefinition), typeof(ExpressionEditor));

		public static readonly DependencyProperty DocumentElementGeneratorProperty =
			DependencyProperty.Register(nameof(DocumentElementGenerator), typeof(IDocumentElementGenerator), typeof(ExpressionEditor));

		public static readonly DependencyProperty RangeHighlighterProperty =
			DependencyProperty.Register(nameof(RangeHighlighter), typeof(IDocumentRangeHighlighter), typeof(ExpressionEditor));

		#endregion

		#region constructors

		public ExpressionEditor()
		{
			TextEditor = new TextEditor();
			TextEditor.Document.TextChanged += (sender, e) => Expression = TextEditor.Text;
		}

		#endregion

		#region properties

		/// <summary>The text editor that holds the expression.</summary>
		public TextEditor TextEditor { get; }

		public string Expression
		{
			get => (string)GetValue(ExpressionProperty);
			set => SetValue(ExpressionProperty, value);
		}

		public IAutoCompletionGenerator AutoCompletionGenerator
		{
			get => (IAutoCompletionGenerator)GetValue(AutoCompletionGeneratorProperty);
			set => SetValue(AutoCompletionGeneratorProperty, value);
		}

		public IHighlightingDefinition HighlightingDefinition
		{
			get => (IHighlightingDefinition)GetValue(HighlightingDefinitionProperty);
			set => SetValue(HighlightingDefinitionProperty, value);
		}

		public IDocumentElementGenerator DocumentElementGenerator
		{
			get => (IDocumentElementGenerator)GetValue(DocumentElementGeneratorProperty);
			set => SetValue(DocumentElementGeneratorProperty, value);
		}

		public IDocumentRangeHighlighter RangeHighlighter
		{
			get => (IDocumentRangeHighlighter)GetValue(RangeHighlighterProperty);
			set => SetValue(RangeHighlighterProperty, value);
		}

		public bool AcceptsTab { get; set; }

		public bool WordWrap
		{
			get => TextEditor.WordWrap;
			set => TextEditor.WordWrap = value;
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

		public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

		#endregion

		#region methods

		private static void OnExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = (ExpressionEditor)d;
			var text = (string)e.NewValue ?? string.Empty;
			if (editor.TextEditor.Text != text)
				editor.TextEditor.Text = text;
		}

		#endregion
	}
}
