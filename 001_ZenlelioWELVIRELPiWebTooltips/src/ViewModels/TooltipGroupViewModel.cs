/*
 * Builds the view model of a tooltip group once, in the constructor: its label and each shown line
 * become view models, and the value factory and messenger are handed down to every line unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="TooltipGroup"/>: its label and a line view model for each of its lines.
	/// </summary>
	public class TooltipGroupViewModel : TooltipEntryViewModel
	{
		public TooltipGroupViewModel(TooltipGroup group, ITooltipValueFactory valueFactory, IMessenger messenger = null) : base(group)
		{
			Label = group.HasLabel() ? valueFactory.CreateViewModel(group.Label, messenger) : null;
			// A MaxDisplayEntries of zero or less keeps all lines; with 3 and five lines, only the
			// first three are shown.
			var children = group.MaxDisplayEntries > 0 ? group.Children.Take(group.MaxDisplayEntries) : group.Children;
			Children = children.Select(line => new TooltipLineViewModel(line, valueFactory, messenger)).ToList();
		}

		public ITooltipValueViewModel Label { get; }

		public bool HasLabel => Label != null;

		public IReadOnlyList<TooltipLineViewModel> Children { get; }

		public override bool NeedsSpacing => true;
	}
}
