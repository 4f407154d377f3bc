/*
 * Builds the view model of one tooltip line in its constructor: the label and each shown value
 * become view models of the value factory, and the separator is copied, so the Values list is
 * fixed from then on.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="TooltipLine"/>: its label and its values, each as a view model of the value factory.
	/// </summary>
	public class TooltipLineViewModel : TooltipEntryViewModel
	{
		public TooltipLineViewModel(TooltipLine line, ITooltipValueFactory valueFactory, IMessenger messenger = null) : base(line)
		{
			Label = line.HasLabel() ? valueFactory.CreateViewModel(line.Label, messenger) : null;
			// A MaxDisplayEntries of zero or less keeps every value; a positive count keeps that
			// many from the start, in their order.
			var values = line.MaxDisplayEntries > 0 ? line.Content.Take(line.MaxDisplayEntries) : line.Content;
			Values = values.Select(value => valueFactory.CreateViewModel(value, messenger)).ToList();
			Separator = line.Separator;
		}

		public ITooltipValueViewModel Label { get; }

		public bool HasLabel => Label != null;

		public IReadOnlyList<ITooltipValueViewModel> Values { get; }

		public string Separator { get; }
	}
}
