using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Property
{
	/// <summary>
	/// Sent by a property editor to the designer that hosts it, about the label elements that the
	/// edited value refers to: to bracket changes to them as one edit, to highlight or to select them.
	/// </summary>
	public class PropertyEditorMessage : IMessage
	{
		public PropertyEditorMessage(MessageKindType messageKind, ISet<ILabelElement> elements, string description = null)
		{
			MessageKind = messageKind;
			Elements = elements;
			Description = description;
		}

		public enum MessageKindType
		{
			/// <summary>Changes to the elements follow, to be recorded as one edit named by the description.</summary>
			BeginEdit,
			/// <summary>The changes announced by BeginEdit are done.</summary>
			EndEdit,
			/// <summary>The elements are to be highlighted; null clears the highlight.</summary>
			HighlightElements,
			/// <summary>The elements are to be selected.</summary>
			SelectReferences
		}

		public MessageKindType MessageKind { get; }

		/// <summary>The elements concerned; null for none.</summary>
		public ISet<ILabelElement> Elements { get; }

		/// <summary>The name of the edit, for BeginEdit and EndEdit.</summary>
		public string Description { get; }
	}
}
