/*
 * Code-behind for a dialog that edits the width of a LineWidthViewModel. When the data context
 * becomes such a view model, its width is clamped to 1–100 and wrapped in a numeric property view
 * model that is bound by name to LineWidth. An EditorViewModel with localized texts then exposes
 * it through the read-only LineWidthEditor property. Any other data context clears the editor.
 */
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	public partial class CustomLineWidthDialog
	{
		public CustomLineWidthDialog()
		{
			// Subscribed before InitializeComponent so that a data context assigned while the XAML
			// loads also builds the editor.
			DataContextChanged += OnDataContextChanged;

			InitializeComponent();
		}

		/// <summary>
		/// Gets the edit view model for line width.
		/// </summary>
		public EditorViewModel LineWidthEditor
		{
			get => (EditorViewModel)GetValue(LineWidthEditorProperty);
			private set => SetValue(LineWidthEditorPropertyKey, value);
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is LineWidthViewModel viewModel)
			{
				// Clamps the stored width into the metadata range before editing: 150 becomes
				// Min(150, 100) = 100, and 0.5 becomes Max(1, 0.5) = 1.
				viewModel.LineWidth = (float)System.Math.Max(LineWidthMetadata.MinValue, System.Math.Min(viewModel.LineWidth, LineWidthMetadata.MaxValue));
				var propertyViewModel = new NumericValuePropertyViewModel(new SinglePropertyConnector<float, LineWidthViewModel>(viewModel, nameof(LineWidthViewModel.LineWidth)), LineWidthMetadata);
				LineWidthEditor = new EditorViewModel(propertyViewModel, ResourceHelper.Get<CustomLineWidthDialog>("TextLineWidth"), ResourceHelper.Get<CustomLineWidthDialog>("LineWidthTextBox"));
			}
			else
			{
				LineWidthEditor = null;
			}
		}

		/// <summary>
		/// Bounds and step for the numeric editor, shared by every dialog instance; the clamp above
		/// uses the same bounds.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute LineWidthMetadata = new NumericPropertyMetadataAttribute
		{
			MinValue = 1,
			MaxValue = 100,
			Step = 0.1
		};

		/// <summary>
		/// Registered read-only, so only this class can set LineWidthEditor, through the private
		/// key.
		/// </summary>
		private static readonly DependencyPropertyKey LineWidthEditorPropertyKey = DependencyProperty.RegisterReadOnly(nameof(LineWidthEditor), typeof(EditorViewModel), typeof(CustomLineWidthDialog), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="LineWidthEditor"/> property.
		/// </summary>
		public static readonly DependencyProperty LineWidthEditorProperty = LineWidthEditorPropertyKey.DependencyProperty;
	}
}
