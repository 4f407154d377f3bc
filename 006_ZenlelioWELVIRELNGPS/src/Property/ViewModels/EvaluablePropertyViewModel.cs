/*
 * Abstract base for grid editors of an Evaluable<T>, where T is a convertible struct. It builds
 * two sub-editors: a formula editor for the Expression text and a bool editor for the
 * UseExpression switch. Each reads one entry per selected item and writes an edit to all items.
 * Derived classes add the editor for the plain value and the clipboard commands.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Element.Types;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	public abstract class EvaluablePropertyViewModel<T> : PropertyViewModelBase<Evaluable<T>> where T : struct, IConvertible
	{
		public EvaluablePropertyViewModel(IPropertyConnector<Evaluable<T>> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			// The getter lists each selected item's Expression. The setter ignores its first
			// argument and sends the text to UpdateExpression.
			Expression = new FormulaPropertyViewModel(new UniversalPropertyConnector<string, Evaluable<T>>(_ => model.Values.Select(evaluable => evaluable.Expression),
																										   (_, value) => UpdateExpression(value),
																										   Model,
																										   true),
													  metadata);

			// The switch is given null metadata, unlike the formula editor, which gets the
			// property's metadata.
			UseExpression = new BoolPropertyViewModel(new UniversalPropertyConnector<bool, Evaluable<T>>(_ => model.Values.Select(evaluable => evaluable.UseExpression),
																										 (_, value) => UpdateUseExpression(value),
																										 Model,
																										 true),
													  null);
		}

		public BoolPropertyViewModel UseExpression { get; }

		public FormulaPropertyViewModel Expression { get; }

		/// <summary>
		/// The same expression string is assigned to every selected evaluable.
		/// </summary>
		private void UpdateExpression(string expression)
		{
			foreach (var evaluable in Model.Values)
			{
				evaluable.Expression = expression;
			}
		}

		private void UpdateUseExpression(bool useExpression)
		{
			foreach (var evaluable in Model.Values)
			{
				evaluable.UseExpression = useExpression;
			}
		}
	}
}
