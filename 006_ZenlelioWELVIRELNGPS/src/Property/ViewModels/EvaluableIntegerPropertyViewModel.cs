/*
 * Shows an Evaluable<int> in the property grid. The base class supplies the formula text and
 * use-expression switch, and this class adds a numeric editor for the fixed value. That editor is
 * fed by a connector that lists every selected item's Value and applies edits to all of them
 * through UpdateValue. Copy and Paste commands are registered with the grid, and the same methods
 * both answer availability and perform the action.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Data;
	using Zenlelio.WELVIREL.NGPS.Element.Types;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	public class EvaluableIntegerPropertyViewModel : EvaluablePropertyViewModel<int>
	{
		public EvaluableIntegerPropertyViewModel(IPropertyConnector<Evaluable<int>> model,
												 IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			// One value is yielded per selected item, which lets the numeric editor detect
			// differing values. The setter's first argument is unused, and the new number goes to
			// every item.
			Value = new NumericValuePropertyViewModel(new UniversalPropertyConnector<int, Evaluable<int>>(_ => model.Values.Select(evaluable => evaluable.Value),
																										  (_, value) => UpdateValue(value),
																										  Model,
																										  true),
													  metadata);
		}

		public NumericValuePropertyViewModel Value { get; }

		private void UpdateValue(int value)
		{
			foreach (var evaluable in Model.Values)
			{
				evaluable.Value = value;
			}
		}

		private bool CanCopy(bool performExecute)
		{
			// Copying is refused when the selection holds differing values, so only a single
			// agreed Evaluable is ever stored.
			var canCopy = !HasDifferentValues;

			if (canCopy && performExecute)
			{
				SerializableClipboardHelper.Store(Model.Value);
			}

			return canCopy;
		}

		private bool CanPaste(bool performExecute)
		{
			var canPaste = SerializableClipboardHelper.HasDataFor<Evaluable<int>>();

			if (canPaste && performExecute)
			{
				// A null result skips the write even though availability was reported as true.
				var evaluable = SerializableClipboardHelper.Get<Evaluable<int>>();

				if (evaluable != null)
				{
					Model.FirePropertyChanging();
					foreach (var modelValue in Model.Values)
					{
						// All three members are overwritten on each selected item, between one
						// changing and one changed notification.
						modelValue.UseExpression = evaluable.UseExpression;
						modelValue.Expression = evaluable.Expression;
						modelValue.Value = evaluable.Value;
					}

					Model.FirePropertyChanged();
				}
			}

			return canPaste;
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
		}
	}
}
