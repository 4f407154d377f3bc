/*
 * Wraps a FontStyle as a preview list entry. It exposes the style's brush, font family and bold,
 * italic, strike-out and underline flags, plus display text that defaults to the family name. A
 * size editor is taken from a FontStylePropertyViewModel when one is given. Setting Filter
 * recomputes whether the entry matches.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Windows.Media;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.Common.Strings;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
	using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

	public class FontStylePreviewModel : ViewModelBase<FontStyle>, IPreviewModel, IFilterable
	{
		private string _Filter;
		private bool   _IsFilterMatching;

		public FontStylePreviewModel(FontStyle fontStyle, string text = null, FontStylePropertyViewModel fontStyleViewModel = null)
			: base(fontStyle)
		{
			// If no text is passed, the family's string form is shown.
			Text = text ?? FontFamily.ToString();
			if (fontStyleViewModel != null)
			{
				// SizeEditor stays null when no property view model is supplied.
				SizeEditor = fontStyleViewModel.SizeEditor;
			}
		}

		public Brush      Color      => Model.Brush;
		public FontFamily FontFamily => Model.Typeface.FontFamily;
		public bool       IsBold     => Model.IsBold;
		public bool       IsItalic   => Model.IsItalic;
		public bool       IsStrikeOut => Model.IsStrikedOut;
		public bool       IsUnderlined => Model.IsUnderlined;

		public EditorViewModel SizeEditor { get; }
		public string          Text       { get; }

		public string Filter
		{
			get => _Filter;
			set
			{
				if (Set(ref _Filter, value))
				{
					// A null or empty filter sets IsFilterMatching to false, not true. Otherwise
					// the filter matches when Text contains it, ignoring case, for example "ari"
					// in "Arial".
					IsFilterMatching = (string.IsNullOrEmpty(_Filter) == false) && Text.ContainsIgnoreCase(_Filter);
				}
			}
		}

		public bool IsFilterMatching
		{
			get => _IsFilterMatching;
			private set => Set(ref _IsFilterMatching, value);
		}
	}
}
