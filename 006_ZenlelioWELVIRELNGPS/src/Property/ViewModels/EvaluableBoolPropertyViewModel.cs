/*
 * Shows an Evaluable<bool> in the property grid. The base class supplies the expression and
 * use-expression editors, and this class adds a bool editor for the plain value through a
 * connector that reads each selected item's Value and writes through UpdateValue. The grid is also
 * offered Copy and Paste commands: copy works only when all selected items agree, and paste
 * overwrites all three parts of every selected item.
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

	public class EvaluableBoolPropertyViewModel : EvaluablePropertyViewModel<bool>
	{
		public EvaluableBoolPropertyViewModel(IPropertyConnector<Evaluable<bool>> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			// The getter yields one Value per selected item, so the bool editor sees mixed
			// selections. The setter ignores its first argument and passes the value to
			// UpdateValue, which assigns it to every item.
			Value = new BoolPropertyViewModel(new UniversalPropertyConnector<bool, Evaluable<bool>>( _ => model.Values.Select(evaluable => evaluable.Value),
																									 (_, value) => UpdateValue(value),
																									 Model,
																									 true),
											  metadata);
		}

		public BoolPropertyViewModel Value { get; }

		private void UpdateValue(bool value)
		{
			foreach (var evaluable in Model.Values)
			{
				evaluable.Value = value;
			}
		}

		/// <summary>
		/// The same method is both the availability check and the action: with performExecute false
		/// it only reports whether copying is possible.
		/// </summary>
		private bool CanCopy(bool performExecute)
		{
			var canCopy = !HasDifferentValues;

			if (canCopy && performExecute)
			{
				SerializableClipboardHelper.Store(Model.Value);
			}

			return canCopy;
		}

		private bool CanPaste(bool performExecute)
		{
			var canPaste = SerializableClipboardHelper.HasDataFor<Evaluable<bool>>();

			if (canPaste && performExecute)
			{
				var evaluable = SerializableClipboardHelper.Get<Evaluable<bool>>();

				if (evaluable != null)
				{
					// The changing and changed notifications enclose the whole loop, so the write
					// to every selected item is announced once.
					Model.FirePropertyChanging();
					foreach (var modelValue in Model.Values)
					{
						// UseExpression, Expression and Value are all copied, so a pasted item
						// takes both the mode and the data of the other mode.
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
