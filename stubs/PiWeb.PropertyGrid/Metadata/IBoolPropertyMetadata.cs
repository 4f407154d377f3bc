// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.IBoolPropertyMetadata: text, image
// and tool tip of a check box editor.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public interface IBoolPropertyMetadata : IPropertyMetadata
	{
		ImageSource Image { get; }

		string Text { get; }

		/// <summary>Makes the tool tip from the values of the edited objects.</summary>
		Func<IEnumerable<object>, string> ToolTipCreator { get; }
	}
}
