/*
 * Edits a FontFamily across a selection. RefreshRequested derives SelectedFontFamily from the
 * model values, and setting SelectedFontFamily writes back to Model.Value. Copy puts the family's
 * string form on the clipboard, and paste rebuilds a FontFamily from that string and assigns it to
 * Model.Value.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Collections.Generic;
	using System.Windows.Media;
	using Zenlelio.WELVIREL.NGPS.Data;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	public class FontFamilyPropertyViewModel : PropertyViewModelBase<FontFamily>
	{
		private FontFamily _SelectedFontFamily;

		public FontFamilyPropertyViewModel(IPropertyConnector<FontFamily> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		public FontFamily SelectedFontFamily
		{
			get => _SelectedFontFamily;
			set
			{
				// The model is written only when Update reports a change, so assigning the current
				// family again writes nothing.
				if (Update(ref _SelectedFontFamily, value))
				{
					Model.Value = value;
				}
			}
		}

		protected override void RefreshRequested()
		{
			// If the selected items do not share one family, HasDifferentValues becomes true and
			// SelectedFontFamily is cleared to null.
			HasDifferentValues = CompareHelper.HasOneDistinctValue(Model.Values, out var fontFamily) == false;
			SelectedFontFamily = HasDifferentValues ? null : fontFamily;
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
		}

		private bool CanCopy(bool performExecute)
		{
			// Copying needs one shared, non-null family, because Model.Value.ToString() is called
			// on it.
			var canCopy = (HasDifferentValues == false) && (Model.Value != null);

			if (canCopy && performExecute)
			{
				// The family is stored as its string form, for example "Arial", which CanPaste
				// turns back into a FontFamily with new FontFamily("Arial").
				SerializableClipboardHelper.Store<FontFamily>(Model.Value.ToString());
			}

			return canCopy;
		}

		private bool CanPaste(bool performExecute)
		{
			var canPaste = SerializableClipboardHelper.HasDataFor<FontFamily>();

			if (canPaste && performExecute)
			{
				var fontFamilyString = SerializableClipboardHelper.GetData<FontFamily>();

				if (fontFamilyString != null)
				{
					Model.Value = new FontFamily(fontFamilyString);
				}
			}

			return canPaste;
		}
	}
}
