/*
 * Dialog model for renaming a group: the base class handles the new name against the existing
 * names, and this class adds an editable description that starts from the current text.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributePropertyGridGroupRenameViewModel : NameEditingViewModel
	{
		private string _Description;

		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		public AttributePropertyGridGroupRenameViewModel(IEnumerable<string> existingNames, string suggestedName, string description)
			: base(existingNames, suggestedName, null, true)
		{
			Description = description;
		}
	}
}
