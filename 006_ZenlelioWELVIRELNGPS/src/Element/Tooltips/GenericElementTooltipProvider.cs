using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	/// <summary>
	/// Tooltip provider that the <see cref="TooltipProviderFactory"/> resolves through the
	/// container and then binds to the element it serves.
	/// </summary>
	/// <typeparam name="TElement">The element type served.</typeparam>
	public abstract class GenericElementTooltipProvider<TElement> : ElementTooltipProvider<TElement>, IGenericElementTooltipProviderInitialization where TElement : Element
	{
		void IGenericElementTooltipProviderInitialization.Initialize(Element tooltipElement)
		{
			// The factory only hands over elements whose type registered this provider, so another
			// type is a wiring error and fails here rather than on hover.
			if (tooltipElement == null)
				throw new ArgumentNullException(nameof(tooltipElement));

			TooltipElement = tooltipElement as TElement
				?? throw new ArgumentException($"{GetType().Name} serves {typeof(TElement).Name}, not {tooltipElement.GetType().Name}.", nameof(tooltipElement));
		}
	}
}
