/*
 * Dialog model for creating a group: the base class handles the name against the existing names
 * and the suggested name, and this class adds an editable description that starts with the given
 * text.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributePropertyGridGroupCreateViewModel : NameEditingViewModel
	{
		private string _Description;

		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		public AttributePropertyGridGroupCreateViewModel(IEnumerable<string> existingNames, string suggestedName,string description) 
			: base(existingNames, suggestedName, null, true )
		{
			Description = description;
		}
	}
}
